/*
 * Checks how service calls handle a refused session: a 401 is retried once, a second 401 ends the
 * session, and without stored tokens nothing is sent. After signing in, Prepare clears the proxy's
 * log, so only the app's own requests are counted.
 */
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using Xunit;

namespace FieldService.Tests
{
    public class ApiClientTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public async Task SecondRefusalInARowEndsTheSession()
        {
            app.Prepare("tester");
            app.Proxy.FailNext("/servicecall/deletecase", 401);
            app.Proxy.FailNext("/servicecall/deletecase", 401);

            await Assert.ThrowsAsync<SessionInvalidException>(() => app.Get<IServiceCallService>().Delete(new ServiceCall()));

            // Two requests reached the path: the first 401 led to one retry, and the second 401
            // raised SessionInvalidException.
            Assert.Equal(2, app.Proxy.To("/servicecall/deletecase").Count);
        }

        [Fact]
        public async Task WithoutSignInNoRequestIsSent()
        {
            app.Prepare(null);

            await Assert.ThrowsAsync<SessionInvalidException>(() => app.Get<IServiceCallService>().Delete(new ServiceCall()));

            Assert.Empty(app.Proxy.Requests);
        }
    }
}
