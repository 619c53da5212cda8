/*
 * Walks the start-up routing across four restarts over the same data folder. With no stored login
 * the app opens Login, and with a login one day old it opens the EULA. Once the EULA is accepted
 * it opens Home, and a login 31 days old sends it back to Login.
 */
using System;
using ServiceApp.Core.Common;
using ServiceApp.View;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    [Collection("ServiceTool")]
    public class StartTests
    {
        [Fact]
        public void StartOpensLoginThenEulaThenHomeAsTheStoredLoginSays()
        {
            Application app = ServiceToolApp.Start();
            Assert.IsType<LoginPage>(((NavigationPage)app.MainPage).CurrentPage);

            ServiceToolApp.SetPreference(Constants.LOGIN_SCREEN, Constants.TRUE);
            ServiceToolApp.SetPreference(Constants.LOGIN_DATE, ServiceToolApp.Days(1));
            app = ServiceToolApp.Start();
            Assert.IsType<Eula>(((NavigationPage)app.MainPage).CurrentPage);

            ServiceToolApp.SetPreference(Constants.EULA_SHOWED, Constants.TRUE);
            app = ServiceToolApp.Start();
            Assert.IsType<Home>(app.MainPage);
            string home = ServiceToolApp.WaitFor("tabs:");
            Console.WriteLine(home);

            // A login 31 days old is no longer accepted, while one day old was.
            ServiceToolApp.SetPreference(Constants.LOGIN_DATE, ServiceToolApp.Days(31));
            app = ServiceToolApp.Start();
            Assert.IsType<LoginPage>(((NavigationPage)app.MainPage).CurrentPage);
        }
    }
}
