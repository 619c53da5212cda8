using System;
using System.IO;
using ConsoleForms;
using ServiceApp.Common;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using Xamarin.Forms;

namespace ServiceApp.Example
{
    /// <summary>
    /// MainActivity's part: the Forms platform, the platform services (files and preferences,
    /// clipboard), the static database and the app, handed to the console platform. Arguments:
    /// the data folder and the web server's URL (the server stand-in on this machine). The service
    /// module's network is this machine; the environment variable WIFI_INTERFACE names the
    /// interface that stands for its Wi-Fi (lo for the module stand-in).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "servicetool-data");
            ConsolePlatform.Run(Start(dataFolder, args.Length > 1 ? args[1] : "http://127.0.0.1:5080/"));
        }

        public static App Start(string dataFolder, string serverUrl)
        {
            Settings.ServerUrl = serverUrl;
            Settings.ServiceModuleAddressPrefix = "127.0.0.1";
            ConsolePlatform.Init();
            DependencyService.RegisterSingleton<IPlatformService>(new ConsolePlatformService(dataFolder));
            DependencyService.RegisterSingleton<IClipboardService>(new ConsoleClipboardService());
            UserDB.Initialize();
            return Device.InvokeOnMainThreadAsync(() => new App()).Result;
        }
    }
}
