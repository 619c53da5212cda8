/*
 * Logging contract for info, error and timing entries; each method's LogStatuses default matches
 * its name. The trailing caller parameters are filled in at the call site with the calling member,
 * source file path and line, so callers pass only the message, plus the exception for Error;
 * passing them explicitly overrides those values.
 */
using Service.Sdk.Models;

namespace Service.Sdk.Interface;

public interface ILoggerService
{
    void Info(string message, LogStatuses status = LogStatuses.Info,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0);
    
    void Error(string message, Exception exception, LogStatuses status = LogStatuses.Error,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0);
    
    void MeasureTime(string data, LogStatuses status = LogStatuses.MeasureTime,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0);
}
