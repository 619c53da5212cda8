/*
 * Implements ILoggerService. Both methods do work only when Settings.IsLogWrite is set, and then
 * only read the current thread id through the IPlatformService resolved from AppFactory.
 */
using System;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.Interface
{
    public class LoggerService : ILoggerService
    {
        public void LogInfo(string info)
        {
            if (Settings.IsLogWrite)
            {
                var platformService = AppFactory.Resolve<IPlatformService>();
                int threadId = platformService.GetThreadId();
            }

        }

        public void LogError(string message, Exception ex)
        {
            if (Settings.IsLogWrite)
            {
                var platformService = AppFactory.Resolve<IPlatformService>();
                int threadId = platformService.GetThreadId();
            }
        }
    }
}
