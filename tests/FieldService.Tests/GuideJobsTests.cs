/*
 * Opens the call Rough cut edges from the Calls tab after a signed-in start and follows its
 * entries. These are a technical guide behind a disclaimer and its rating, a solution guide, a
 * spare-part order with parcel tracking, and an HTML attachment. Links that leave the app are
 * checked through what Opened captures from standard output, and pages are checked through their
 * view models via Shown. Anything sent back is read from the server's sections.
 */
using System.Text.Json.Nodes;
using ConsoleForms;
using ServiceApp.Core.ViewModels;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using Xamarin.Forms;
using TestHelpers;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The guides and the spare-part orders of a call, from the app's start on the console platform against the backend stand-in.</summary>
    public class GuideJobsTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        private void OpenCall()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            ConsolePlatform.Execute("tab Calls");
            ExampleHost.WaitFor("Rough cut edges");
            ConsolePlatform.Execute("item Rough cut edges");
            // Call history shows once the call's page has loaded, so later taps find its entries.
            ExampleHost.WaitFor("Call history");
        }

        [Fact]
        public void ATechnicalGuideIsReadAfterTheDisclaimerAndRated()
        {
            OpenCall();

            var screen = ConsolePlatform.Execute("tap Call product report");
            Assert.Contains("Cutting head collision: check and realign the nozzle", screen);
            ConsolePlatform.Execute("tap Call show detail");
            // The guide's detail is reached only through the disclaimer page, whose text is read
            // from its view model.
            Assert.Contains("Follow the guide at your own risk", ExampleHost.Shown<TechnicalGuideDisclaimerViewModel>().DisclaimerText);
            ConsolePlatform.Execute("tap Productreport disclaimer submit");
            var guide = ExampleHost.Shown<TechnicalGuideDetailViewModel>();
            // FileUri is filled in after the page shows, so it is polled before the file is read.
            Assert.True(Poll.Until(() => guide.FileUri != null, 5000));
            Assert.Contains("<h1>Cutting head collision</h1>", File.ReadAllText(guide.FileUri));
            ConsolePlatform.Execute("tap Product report toolbar item");
            ConsolePlatform.Execute("tap like");
            ConsolePlatform.Execute("type Product report feedback page = It helped.");
            ConsolePlatform.Execute("tap Send");

            ExampleHost.WaitFor("== Case number 4711004 ==");
            // The guide's feedback list holds a single entry, tied to the opened call by its id.
            var feedback = app.Server.Section("technicalGuides")[0]["feedback"].AsArray().Single();
            Assert.Equal("Good", (string)feedback["rating"]);
            Assert.Equal("It helped.", (string)feedback["text"]);
            Assert.Equal("c0000000-0000-0000-0000-000000001004", (string)feedback["callId"]);
        }

        [Fact]
        public void ASolutionGuideOfTheActionLogOpensAtItsLink()
        {
            OpenCall();

            // Tapping the title alone opens nothing; the browser opens at the link on the
            // following Call show detail.
            ConsolePlatform.Execute("tap Solution guide title");

            Assert.Contains("[open browser] https://guides.service.example/solution/cut-quality", ExampleHost.Opened("tap Call show detail"));
        }

        [Fact]
        public void ASparePartOrderShowsItsPositionsAndTracksItsParcel()
        {
            OpenCall();

            ConsolePlatform.Execute("tap Action sparepart order");

            ExampleHost.WaitFor("45001234");
            var screen = ConsolePlatform.Screen();
            // Each position shows its name, quantity and part number on separate indented lines.
            Assert.Contains("Nozzle 1.5 mm\n          2x\n          1234567", screen);
            Assert.Contains("Protective glass\n          1x\n          2345678", screen);
            Assert.Contains("[open browser] https://tracking.parcel.example/track?id=PK123456", ExampleHost.Opened("tap Tracking link button"));
        }

        [Fact]
        public void AnHtmlAttachmentOfTheActionLogShowsAsALocalPage()
        {
            OpenCall();

            ConsolePlatform.Execute("tap cleaning-steps.html");

            Assert.Contains("<h1>Cleaning the lens</h1>", ((HtmlWebViewSource)ExampleHost.Shown<LocalHtmlViewModel>().WebViewSource).Html);
            // Once the attachment has been shown, entry 25 on the server has the type
            // ChatAttachmentHandled.
            var entry = app.Server.Section("calls").SelectMany(c => c["actionLogEntries"].AsArray()).Single(e => (int)e["id"] == 25);
            Assert.Equal("ChatAttachmentHandled", (string)entry["type"]);
        }
    }
}
