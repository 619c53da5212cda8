using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using ConsoleForms;
using ServiceApp;
using ServiceApp.Core.Common;
using ServiceApp.Example;
using ServiceApp.View;
using SQLite;
using TestHelpers;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    /// <summary>
    /// The app as the example starts it, over one data folder for the whole run (the app keeps
    /// its database statically, as on a device). Tests using it run one at a time.
    /// </summary>
    [CollectionDefinition("ServiceTool", DisableParallelization = true)]
    public class ServiceToolCollection
    {
    }

    static class ServiceToolApp
    {
        public static readonly string DataFolder = Directory.CreateTempSubdirectory("servicetool").FullName;

        /// <summary>
        /// A free loopback port, the app's server for the whole run (the app makes its URLs once):
        /// nothing answers there unless a test starts the server stand-in on it.
        /// </summary>
        public static readonly int ServerPort = LoopbackServer.FreePort();

        /// <summary>
        /// Set when the tests load, before any test reads Constants (whose URLs are made from it).
        /// </summary>
        [ModuleInitializer]
        internal static void PointTheAppAtTheServerPort()
        {
            Settings.ServerUrl = "http://127.0.0.1:" + ServerPort + "/";
        }

        /// <summary>
        /// A new start of the app, shown on the console platform.
        /// </summary>
        public static Application Start()
        {
            Application app = Program.Start(DataFolder, Settings.ServerUrl);
            ConsolePlatform.Start(app);
            return app;
        }

        /// <summary>
        /// Stores a preference as the app does; the app's database comes with its first start.
        /// </summary>
        public static void SetPreference(string key, string value)
        {
            if (Application.Current == null)
            {
                Start();
            }
            AppFactory.GetDb().InsertPreference(key, value).Wait();
        }

        public static string WaitFor(string text, int timeoutMs = 5000)
        {
            Poll.Until(() => ConsolePlatform.Screen().Contains(text), timeoutMs);
            return ConsolePlatform.Screen();
        }

        /// <summary>
        /// The screen once it shows the text (the app and the device answer in their own time).
        /// </summary>
        public static string Expect(string text, int timeoutMs = 10000)
        {
            string screen = WaitFor(text, timeoutMs);
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// A login date the given number of days ago, as the app stores it.
        /// </summary>
        public static string Days(int ago) => string.Format(new CultureInfo("en-US"), "{0}", DateTime.Now.AddDays(-ago));

        /// <summary>
        /// A remembered login, the EULA accepted and the region chosen: the app opens at Home.
        /// </summary>
        public static Home StartAtHome()
        {
            SetPreference(Constants.LOGIN_SCREEN, Constants.TRUE);
            SetPreference(Constants.LOGIN_DATE, Days(1));
            SetPreference(Constants.EULA_SHOWED, Constants.TRUE);
            SetPreference(Constants.REGION, "EMEA");
            return (Home)Start().MainPage;
        }

        /// <summary>
        /// The page on top of the app's navigation: of Home's detail, or of the main navigation page.
        /// Read on the app's main thread, where the navigation changes.
        /// </summary>
        public static Page Top() => Device.InvokeOnMainThreadAsync(() => App.Navigation.NavigationStack[^1]).Result;

        /// <summary>
        /// The app's user database, opened beside the app as a second connection.
        /// </summary>
        public static void UserDatabase(Func<SQLiteConnection, int> work)
        {
            using var db = new SQLiteConnection(Path.Combine(DataFolder, Constants.USER_DB));
            work(db);
        }
    }
}
