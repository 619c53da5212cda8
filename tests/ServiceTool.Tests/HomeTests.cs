using System;
using System.Globalization;
using ConsoleForms;
using ServiceApp.Core.Common;
using ServiceApp.View;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    [Collection("ServiceTool")]
    public class HomeTests
    {
        /// <summary>
        /// A remembered login, the EULA accepted and the region chosen: the app opens at Home.
        /// </summary>
        static Home StartAtHome()
        {
            ServiceToolApp.SetPreference(Constants.LOGIN_SCREEN, Constants.TRUE);
            ServiceToolApp.SetPreference(Constants.LOGIN_DATE, string.Format(new CultureInfo("en-US"), "{0}", DateTime.Now.AddDays(-1)));
            ServiceToolApp.SetPreference(Constants.EULA_SHOWED, Constants.TRUE);
            ServiceToolApp.SetPreference(Constants.REGION, "EMEA");
            return (Home)ServiceToolApp.Start().MainPage;
        }

        [Fact]
        public void MenuItemsSwitchHomesDetail()
        {
            Home home = StartAtHome();
            Assert.Contains("tabs: *Diagnostics* | Automatic | Reports", ConsolePlatform.Screen());

            foreach (var (item, page) in new[] { ("Downloads", typeof(DownloadPage)), ("Help", typeof(HelpPage)), ("Terms of use", typeof(Eula)), ("Home", typeof(HomeDetailPage)) })
            {
                Assert.Contains("Log out", ConsolePlatform.Execute("menu"));
                ConsolePlatform.Execute("item " + item);
                Assert.IsType(page, ((NavigationPage)home.Detail).CurrentPage);
                Assert.False(home.IsPresented);
            }
        }

        [Fact]
        public void SettingsRegionPickerListsTheRegionsOfTheStaticDatabase()
        {
            StartAtHome();
            ConsolePlatform.Execute("menu");
            string settings = ConsolePlatform.Execute("item Settings");

            Assert.Contains("pick Select region: Europe, Middle East and Africa (North America | Asia Pacific | Central and South America | Europe, Middle East and Africa | Japan)", settings);
        }
    }
}
