/*
 * Drives the Home master-detail page through the console platform. StartAtHome opens Home from
 * stored preferences, and commands then open the menu and choose items; each item must replace the
 * detail's current page and close the menu. The settings test reads the region picker's text.
 */
using ConsoleForms;
using ServiceApp.View;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    [Collection("ServiceTool")]
    public class HomeTests
    {
        [Fact]
        public void MenuItemsSwitchHomesDetail()
        {
            Home home = ServiceToolApp.StartAtHome();
            Assert.Contains("tabs: *Diagnostics* | Automatic | Reports", ConsolePlatform.Screen());

            // The menu is reopened for each item because choosing one closes it; Home comes last,
            // returning to the starting detail.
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
            ServiceToolApp.StartAtHome();
            ConsolePlatform.Execute("menu");
            string settings = ConsolePlatform.Execute("item Settings");

            Assert.Contains("pick Select region: Europe, Middle East and Africa (North America | Asia Pacific | Central and South America | Europe, Middle East and Africa | Japan)", settings);
        }
    }
}
