/*
 * Drives the Settings screens through console commands and checks the screens, the user that
 * app.Server stores, and services resolved from the MvvmCross container. OpenSettings starts the
 * app as a seed user, waits for the tab bar, taps Settings and returns that screen. Tests that
 * change the seed user do so before calling it, so the start reads the changed data. Tests that
 * change a stored user setting or the current culture restore it in finally, because the static
 * container and the culture are shared beyond one test's host.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using ConsoleForms;
using MvvmCross;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.ViewModels.Settings;
using Xamarin.Forms;
using TestHelpers;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The settings' jobs, from the app's start on the console platform against the backend stand-in.</summary>
    public class SettingsJobsTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// The default user is "tester"; the language test passes another seed user.
        /// </summary>
        private string OpenSettings(string user = "tester")
        {
            app.StartOnServer(user);
            ExampleHost.WaitFor("tabs:");
            return ConsolePlatform.Execute("tap Settings");
        }

        [Fact]
        public void TheAccountShowsTheUsersDetails()
        {
            OpenSettings();

            var screen = ConsolePlatform.Execute("item Account");

            // The account screen prints each value on an indented line under its label.
            Assert.Contains("Customer number\n      100200", screen);
            Assert.Contains("Name\n      Tom Tester", screen);
            Assert.Contains("Company\n      Example Metal Works", screen);
            Assert.Contains("tom.tester@customer.example", screen);
        }

        [Fact]
        public void TheUserSettingsAreSaved()
        {
            OpenSettings();
            ConsolePlatform.Execute("item User settings");
            // The settings service is resolved from the container so the test can read the saved
            // value and remove it afterwards.
            var settings = Mvx.IoCProvider.Resolve<IUserSettingsService>();
            try
            {
                ConsolePlatform.Execute("toggle Always upload media");
                ConsolePlatform.Execute("tap Save changes");

                // Saving must write the flag at once, and reopening the screen must show the
                // switch on.
                Assert.True(settings.Get<bool>("AlwaysUploadMedia"));
                ConsolePlatform.Execute("back");
                Assert.Contains("switch Always upload media: on", ConsolePlatform.Execute("item User settings"));
            }
            finally
            {
                // The key is deleted even when an assertion fails, so later tests start without
                // it.
                settings.Delete("AlwaysUploadMedia");
            }
        }

        [Fact]
        public void TheMachineSelectionNarrowsTheMachinesAndTheCallFilter()
        {
            OpenSettings();
            ConsolePlatform.Execute("item Machine selection");
            // Enabling the filter and toggling Laser 3030 leaves only A100001 among the preferred
            // machines.
            ConsolePlatform.Execute("toggle Enable filter");
            ConsolePlatform.Execute("toggle Laser 3030");

            ConsolePlatform.Execute("tap Save changes");

            // The save posts to the backend; this polls up to 5000 ms until exactly one
            // setpreferredmachines request has gone through the proxy, and only then reads the
            // stored user.
            Assert.True(Poll.Until(() => app.Proxy.To("/user/setpreferredmachines").Count == 1, 5000));
            var user = app.Server.FindUser("tester");
            Assert.True((bool)user["preferredMachinesActive"]);
            Assert.Equal(new[] { "A100001" }, user["preferredMachines"].AsArray().Select(m => (string)m));
            ConsolePlatform.Execute("back");
            // Two backs return to the machine overview, which now lists only A100001.
            var screen = ConsolePlatform.Execute("back");
            Assert.Contains("Laser 3030 | <ChevronRight> | A100001", screen);
            Assert.DoesNotContain("A100002", screen);
            ConsolePlatform.Execute("tab Calls");
            ExampleHost.WaitFor("Cutting head collision");
            // The call list's machine filter then offers only "all" and A100001.
            Assert.Contains("(Machine filter all | A100001)", ConsolePlatform.Screen());
        }

        [Theory]
        [InlineData("DE", false)]
        [InlineData("CH", true)]
        public void TheCountryDecidesOnTheLanguageMenu(string country, bool language)
        {
            // The country is changed on the stored user before the start, so the start reads it:
            // DE gives no language menu and CH gives one.
            app.Server.FindUser("tester")["country"] = country;

            var screen = OpenSettings();

            Assert.Equal(language, screen.Contains("- Language\n"));
        }

        [Fact]
        public void ALanguageOfTheCountryIsChosen()
        {
            // The current culture is kept so that the finally block can put it back after the save
            // changes it.
            var culture = CultureInfo.CurrentCulture;
            OpenSettings("heidi");
            try
            {
                var screen = ConsolePlatform.Execute("item Language");
                Assert.Contains("- Deutsch | German\n", screen);
                Assert.Contains("- Italiano | Italian\n", screen);
                // Tapping Deutsch marks its row with the CallClosed icon.
                Assert.Contains("- Deutsch | <CallClosed> | German", ConsolePlatform.Execute("item Deutsch"));

                ConsolePlatform.Execute("tap Save changes");

                // Saving a language returns the app to the Machines screen.
                ExampleHost.WaitFor("== Machines ==");
                // The UI culture becomes de-CH, while the stored CustomerLanguage keeps only "de".
                Assert.Equal("de-CH", Mvx.IoCProvider.Resolve<ICultureHelper>().GetUICulture().Name);
                Assert.Equal("de", Mvx.IoCProvider.Resolve<IUserSettingsService>().Get<string>("CustomerLanguage"));
            }
            finally
            {
                Mvx.IoCProvider.Resolve<ICultureHelper>().SetCulture(culture);
            }
        }

        [Fact]
        public void PortugalIsChosenApartFromBrazil()
        {
            var culture = CultureInfo.CurrentCulture;
            // With the user's type switched to Global before the start, the Portuguese item must
            // give pt-PT.
            app.Server.FindUser("tester")["myValdanoType"] = "Global";
            OpenSettings();
            try
            {
                ConsolePlatform.Execute("item Language");
                ConsolePlatform.Execute("item Portuguese");
                ConsolePlatform.Execute("tap Save changes");

                ExampleHost.WaitFor("== Machines ==");
                Assert.Equal("pt-PT", Mvx.IoCProvider.Resolve<ICultureHelper>().GetUICulture().Name);
            }
            finally
            {
                Mvx.IoCProvider.Resolve<ICultureHelper>().SetCulture(culture);
            }
        }

        [Fact]
        public void TheAppInformationShowsTheHelp()
        {
            OpenSettings();
            ConsolePlatform.Execute("item App information");

            ConsolePlatform.Execute("item Help");

            // The help HTML is read from the shown view model; the cast throws if its web view
            // source is not an HtmlWebViewSource.
            var help = ((HtmlWebViewSource)ExampleHost.Shown<HelpViewModel>().WebViewSource).Html;
            Assert.Contains("<h1>Frequently asked questions</h1>", help);
            Assert.Contains("Write to support@service.example.", help);
        }

        [Fact]
        public void TheLegalInformationShowsTheLegalNoticeTheLicencesAndThePrivacyPolicy()
        {
            OpenSettings();
            ConsolePlatform.Execute("item Legal information");

            ConsolePlatform.Execute("item Legal notice");
            Assert.Contains("<h1>Legal notice</h1>", ((HtmlWebViewSource)ExampleHost.Shown<LegalNoticeViewModel>().WebViewSource).Html);
            ConsolePlatform.Execute("back");
            // The licence list shows each library with its homepage and licence.
            Assert.Contains("- Newtonsoft.Json | Homepage | https://newtonsoft.com | License | MIT", ConsolePlatform.Execute("item License info"));
            ConsolePlatform.Execute("back");
            // The privacy policy is not shown in the app but handed to the browser.
            Assert.Contains("[open browser] https://www.service.example/privacy-policy", ExampleHost.Opened("item Privacy policy"));
        }
    }
}
