using Newtonsoft.Json.Linq;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using Xunit;

namespace FieldService.Tests
{
    public class ApiClientTests : IDisposable
    {
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public async Task RequestCarriesTheTicketAndIsSentOnceMoreAfterA401WithARefreshedToken()
        {
            app.Get<IKeyVaultService>().SaveValue("OAuthRefreshToken", "refresh");
            app.Backend.TokenLifetime = 0; // every reconnect has to refresh the access token
            var answers = new Queue<int>(new[] { 401, 200 });
            app.Backend.Routes["/servicecall/deletecase"] = _ => (answers.Dequeue(), "{}");

            await app.Get<IServiceCallService>().Delete(new ServiceCall { CallId = "call-1" });

            var deletes = app.Backend.To("/servicecall/deletecase");
            Assert.Equal(2, deletes.Count);
            Assert.Equal("Bearer ticket-2", deletes[1].Authorization);
            var body = JObject.Parse(deletes[1].Body);
            Assert.Equal("ticket-2", (string)body["token"]);
            Assert.Equal("call-1", (string)body["callId"]);
            Assert.Equal(new[] { "Bearer access-1", "Bearer access-2" }, app.Backend.To("/user/createticket").Select(r => r.Authorization));
            Assert.All(app.Backend.To("/oauth2/token"), r => Assert.Contains("grant_type=refresh_token", r.Body));
        }

        [Fact]
        public async Task SecondRefusalInARowEndsTheSession()
        {
            app.StoreSignIn();
            app.Backend.Routes["/servicecall/deletecase"] = _ => (401, "");

            await Assert.ThrowsAsync<SessionInvalidException>(() => app.Get<IServiceCallService>().Delete(new ServiceCall()));

            Assert.Equal(2, app.Backend.To("/servicecall/deletecase").Count);
        }

        [Fact]
        public async Task WithoutSignInNoRequestIsSent()
        {
            await Assert.ThrowsAsync<SessionInvalidException>(() => app.Get<IServiceCallService>().Delete(new ServiceCall()));

            Assert.Empty(app.Backend.Requests);
        }
    }
}
