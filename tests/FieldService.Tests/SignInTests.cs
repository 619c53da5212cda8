/*
 * Checks two backend rules that refuse a sign-in: a minimum API version set to 99.0, and a country
 * list holding only CH. Each case writes the rule into the backend data and calls Login directly
 * on the authentication service. It then expects an AuthenticationException of the given type and
 * a user still signed out.
 */
using System.Text.Json.Nodes;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using Xunit;

namespace FieldService.Tests
{
    public class SignInTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        [Theory]
        [InlineData("minimumApiVersion", "\"99.0\"", AuthenticationExceptionType.ClientVersionTooOld)]
        [InlineData("serviceAppCountries", "[\"CH\"]", AuthenticationExceptionType.NotAvailableForCountry)]
        public async Task ARefusedSignInTellsWhyAndLeavesTheUserSignedOut(string rule, string value, AuthenticationExceptionType why)
        {
            app.Prepare(null);
            lock (app.Server.Data)
            {
                // The value is parsed as JSON, so the rule is stored as the string "99.0" or the
                // array ["CH"].
                app.Server.Data[rule] = JsonNode.Parse(value);
            }
            var authentication = app.Get<IAuthenticationService>();

            var refusal = await Assert.ThrowsAsync<AuthenticationException>(() => authentication.Login(app.SignIn("tester")));

            Assert.Equal(why, refusal.Type);
            Assert.False(await authentication.IsLoggedIn());
        }
    }
}
