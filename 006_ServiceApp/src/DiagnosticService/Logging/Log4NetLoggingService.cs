/*
 * Routes the service's info and error messages to log4net through one shared instance, so every
 * caller writes through a single logger named after this class.
 */
using log4net;
using System;
using DiagnosticsService.Logging;

namespace DiagnosticService.Logging
{
    public class Log4NetLoggingService : ILoggingService
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(Log4NetLoggingService));

        /// <summary>
        /// Built once when the class is first used; the private constructor leaves Instance as the
        /// only way to get it.
        /// </summary>
        private static readonly ILoggingService _instance = new Log4NetLoggingService();

        private Log4NetLoggingService() 
        {
            
        }

        public static ILoggingService Instance => _instance;

        public void Info(string message)
        {
            _log.Info(message);
        }

        public void Error(string message, Exception ex = null)
        {
            _log.Error(message, ex);
        }
    }
}
