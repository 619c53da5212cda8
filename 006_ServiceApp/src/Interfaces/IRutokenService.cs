/*
 * Contract with one asynchronous install call that returns a boolean outcome.
 */
namespace ServiceApp.Interfaces
{
    public interface IRutokenService
    {
        Task<bool> InstallAsync();
    }
}
