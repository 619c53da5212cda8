/*
 * Drives the Order tab through console commands. Each test starts the app for a backend user,
 * waits for text on the rendered screen, then taps, picks or types and checks the screen or what a
 * tap opened. The first test follows an image search from the pattern recognition call to the
 * recognized articles, their order and markers, an article's shop link and a category's page. The
 * second varies the user's country and checks for the Order tab and its Open shop button.
 */
using ConsoleForms;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The Order tab's jobs, from the app's start on the console platform against the backend stand-in.</summary>
    public class OrderJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test method, so every test gets its own host, ended
        /// by Dispose below.
        /// </summary>
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public void AnImageSearchFindsArticlesAndCategoriesWithTheirProductPagesAndShop()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            ConsolePlatform.Execute("tab Order");
            ConsolePlatform.Execute("pick Machine = Laser 3030");
            // The recognition button is awaited only after a machine is picked.
            ExampleHost.WaitFor("[Pattern recognition call]\n");
            Assert.Contains("Patrec scanning tip title", ConsolePlatform.Execute("tap Pattern recognition call"));
            ConsolePlatform.Execute("tap Start object recognition");
            ConsolePlatform.Execute("type text = copper nozzle for cutting");

            ConsolePlatform.Execute("tap OK");

            ExampleHost.WaitFor("Patrec recognized articles");
            ExampleHost.WaitFor("Nozzle 2.0 mm\n                  <ComponentUnknown>");
            ExampleHost.WaitFor("Nozzle 1.5 mm\n                  <ComponentUsed>");
            var screen = ConsolePlatform.Screen();
            Assert.Contains("Nozzles\n            <GreenArrow>\n            Protective glasses", screen);
            Assert.Contains("Nozzle 1.5 mm\n                  <ComponentUsed>\n                  1234567", screen);
            // Order is checked by screen index: 1.5 mm, then 2.0 mm, then the glasses line. The
            // screen is passed as the message so a failure prints it.
            Assert.True(screen.IndexOf("Nozzle 1.5 mm") < screen.IndexOf("Nozzle 2.0 mm") && screen.IndexOf("Nozzle 2.0 mm") < screen.IndexOf("Protective glass\n"), screen);
            Assert.DoesNotContain("Punching die", screen);

            screen = ConsolePlatform.Execute("tap Select article");
            Assert.Contains("Nozzle 1.5 mm\n            1234567", screen);
            ExampleHost.WaitFor("[Open shop]");
            // Opened returns what the tap opened. The shop link carries the article number in its
            // path and the selected machine as a query parameter.
            Assert.Contains("[open browser] https://shop.service.example/article/1234567?SelectedMachine=A100001", ExampleHost.Opened("tap Open shop"));

            ConsolePlatform.Execute("back");
            // Back on the results, the Nozzles category page lists more items of that category,
            // 2.0 mm among them, but not the glasses.
            screen = ConsolePlatform.Execute("tap Nozzles");
            Assert.Contains("More category items", screen);
            Assert.Contains("Nozzle 2.0 mm", screen);
            Assert.DoesNotContain("Protective glass", screen);
        }

        [Theory]
        [InlineData("DE", "tabs: *Machines* | Order | Calls | Missions", true)]
        [InlineData("CH", "tabs: *Machines* | Order | Calls | Missions", false)]
        [InlineData("JP", "tabs: *Machines* | Calls | Missions", false)]
        [InlineData("GB", "tabs: *Machines* | Calls | Missions", false)]
        public void TheCountryDecidesOnTheOrderTabAndItsShop(string country, string tabs, bool shop)
        {
            // The country is set on the backend's user before the start. The expected tabs show DE
            // and CH with an Order tab and JP and GB without one. Only DE expects the shop button.
            app.Server.FindUser("tester")["country"] = country;
            app.StartOnServer("tester");
            ExampleHost.WaitFor(tabs);

            var screen = ConsolePlatform.Execute("tab Order");

            Assert.Equal(shop, screen.Contains("[Open shop]"));
        }
    }
}
