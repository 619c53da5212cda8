/*
 * Entry point that configures log4net from the entry assembly's configuration. It then has
 * Topshelf host MyService as a Windows service under the LocalSystem account, wiring Start and
 * Stop to the service lifecycle. The process exits with the code Topshelf returns.
 */
using System;
using System.Reflection;
using DiagnosticService.Logging;
using log4net;
using log4net.Config;
using Topshelf;

namespace DiagnosticsService
{
    static class Program
    {
        static void Main()
        {
            var repo = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // Must run before any logger writes, or log4net has no appenders and the messages are
            // lost.
            XmlConfigurator.Configure(repo);

            var log = LogManager.GetLogger(typeof(Program));
            log.Info("Inicializuji MyService...");

            var exitCode = HostFactory.Run(hostConfig =>
            {
                hostConfig.Service<MyService>(service =>
                {
                    service.ConstructUsing(() => new MyService());
                    service.WhenStarted(s => s.Start());
                    service.WhenStopped(s => s.Stop());
                });

                hostConfig.RunAsLocalSystem();
                hostConfig.SetServiceName("MyService");
                hostConfig.SetDisplayName("MyService");
                hostConfig.SetDescription("Sběr diagnostických informací z Windows.");
            });

            Environment.Exit((int)exitCode);
        }
    }
}
