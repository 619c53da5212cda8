using Xunit;

namespace FieldService.Tests
{
    public class StartTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public void WithoutAStoredSignInTheLoginScreenShows()
        {
            app.Start(null);

            ExampleHost.WaitFor("[Login]");
        }

        [Theory]
        [InlineData("US", "tabs: *Machines* | Order | Calls | Missions")]
        [InlineData("GB", "tabs: *Machines* | Calls | Missions")]
        public void WithAStoredSignInTheRootTabsShowWithTheOrderTabWhereTheCountryAllowsIt(string country, string tabs)
        {
            app.Start(country);

            ExampleHost.WaitFor(tabs);
        }
    }
}
