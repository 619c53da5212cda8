/*
 * Logging contract that the service and the module manager write through.
 */
using System;

namespace DiagnosticsService.Logging
{
    public interface ILoggingService
    {
        void Info(string message);
        void Error(string message, Exception ex = null);
    }
}
