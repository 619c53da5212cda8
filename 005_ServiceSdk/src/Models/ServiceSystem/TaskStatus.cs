/*
 * Lifecycle states of a ServiceTaskInfo, with fixed numeric values.
 */
namespace Service.Sdk.Models.ServiceSystem;

public enum TaskStatus
{
    Pending = 0,
    Running = 1,
    Succeeded = 2,
    Failed = 3,
    Canceled = 4,
    Delivered = 5,
    TimedOut = 6
}
