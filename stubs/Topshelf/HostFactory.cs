// Stand-in for Topshelf (not served): runs the service in the console, as Topshelf does when
// started from one: the service is constructed and started, runs until Ctrl+C or until standard
// input closes, and is then stopped. Installing as a Windows service is not supported here.
using System;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        ServiceControlRequestFailed = 1067
    }

    public class ServiceConfigurator<T>
    {
        internal Func<T> Factory;
        internal Action<T> Start;
        internal Action<T> Stop;

        public void ConstructUsing(Func<T> factory) => Factory = factory;
        public void WhenStarted(Action<T> start) => Start = start;
        public void WhenStopped(Action<T> stop) => Stop = stop;
    }

    public class HostConfigurator
    {
        internal Func<Action> CreateService;
        public string ServiceName { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            CreateService = () =>
            {
                T service = configurator.Factory();
                configurator.Start?.Invoke(service);
                return () => configurator.Stop?.Invoke(service);
            };
        }

        public void RunAsLocalSystem() { }
        public void SetServiceName(string name) => ServiceName = name;
        public void SetDisplayName(string name) { }
        public void SetDescription(string description) { }
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            var stopped = new ManualResetEventSlim();
            // The handler is kept until the process ends: a Ctrl+C that comes again while the
            // service stops, or after, is taken here instead of ending the process with the signal.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            try
            {
                Console.WriteLine($"{host.ServiceName} is running; press Ctrl+C to stop.");
                Action stop = host.CreateService();
                // Standard input closing (end of file) also stops the service.
                new Thread(() => { while (Console.In.Read() >= 0) { } stopped.Set(); }) { IsBackground = true }.Start();
                stopped.Wait();
                stop();
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return TopshelfExitCode.ServiceControlRequestFailed;
            }
        }
    }
}
