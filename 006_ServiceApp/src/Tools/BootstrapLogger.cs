/*
 * Holds log calls in a static queue until a real logger is supplied, then replays them in arrival
 * order and forwards later calls straight to it. Error folds the exception text into the message
 * and MeasureTime drops empty data; both then go through Info, so they are queued or forwarded in
 * the same way.
 */
namespace ServiceApp.Tools;

using System.Collections.Concurrent;
using Service.Sdk.Interface;
using Service.Sdk.Models;

public class BootstrapLogger : ILoggerService
{
    /// <summary>
    /// Static, so the queue is shared by every instance; each tuple keeps Info's five arguments in
    /// parameter order.
    /// </summary>
    private static readonly ConcurrentQueue<(string, LogStatuses, string, string, int)> _queue = new();
    private static ILoggerService? _realLogger = null;

    public static void Initialize(ILoggerService realLogger)
    {
        // Set before draining so that calls arriving after this point bypass the queue.
        _realLogger = realLogger;
            
        while (_queue.TryDequeue(out var msg))
        {
            _realLogger.Info(msg.Item1, msg.Item2, msg.Item3, msg.Item4, msg.Item5);
        }
    }
    
    public void Info(
        string data,
        LogStatuses status = LogStatuses.Info,
        string memberName = "",
        string sourceFilePath = "",
        int sourceLineNumber = 0
    )
    {
        if (_realLogger != null)
        {
            _realLogger.Info(data, status, memberName, sourceFilePath, sourceLineNumber);
        }
        else
        {
            _queue.Enqueue((data, status, memberName, sourceFilePath, sourceLineNumber));
        }
    }

    public void Error(
        string message,
        Exception ex,
        LogStatuses status = LogStatuses.Error,
        string memberName = "",
        string sourceFilePath = "",
        int sourceLineNumber = 0
    )
    {
        var fullMessage = $"{message}\nException:\n{ex}";
        Info(fullMessage, status, memberName, sourceFilePath, sourceLineNumber);
    }
    
    public void MeasureTime(
        string data,
        LogStatuses status = LogStatuses.MeasureTime,
        string memberName = "",
        string sourceFilePath = "",
        int sourceLineNumber = 0
    )
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        
        Info(data, status, memberName, sourceFilePath, sourceLineNumber);
    }
}
