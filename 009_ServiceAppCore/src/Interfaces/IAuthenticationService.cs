/*
 * Login from an OAuth token DTO, logout, reconnect with an optional force flag, and an
 * asynchronous logged-in check.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;

namespace ServiceApp.Core.Interfaces
{
    public interface IAuthenticationService
    {
        Task Login(OAuthTokenDto oAuthToken);
        Task Logout();
        Task Reconnect(bool force = false);
        Task<bool> IsLoggedIn();
    }
}
