/*
 * Creates a session from an OAuth token, exposes it, checks an international flag, and destroys
 * it.
 */
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface ISessionService
    {
        ISession Session { get; }
        Task CreateSession(string oAuthToken);
        bool IsMyValdanoInternational();
        void DestroySession();
    }
}
