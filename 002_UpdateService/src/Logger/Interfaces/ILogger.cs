/*
 * Contract for writing one log entry, with Info as the default severity.
 */
using UpdateService.Logger.Models.Enums;

namespace UpdateService.Logger.Interfaces
{
    internal interface ILogger
    {
        void LogData(object data, LogStatus logStatus = LogStatus.Info);
    }
}
