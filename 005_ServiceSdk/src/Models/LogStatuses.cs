/*
 * Status tags passed to ILoggerService; each of its methods defaults to its own tag.
 */
namespace Service.Sdk.Models;

public enum LogStatuses
{
    Info,
    Error,
    MeasureTime
}
