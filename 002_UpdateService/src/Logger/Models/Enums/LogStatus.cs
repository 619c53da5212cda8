/*
 * Severity tags that Log prints by name in brackets on each line.
 */
namespace UpdateService.Logger.Models.Enums
{
    internal enum LogStatus
    {
        Info = 0,
        Error,
        Warning
    }
}
