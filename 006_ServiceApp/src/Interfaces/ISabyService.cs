/*
 * Contract with a single asynchronous install operation that yields a bool.
 */
namespace ServiceApp.Interfaces
{
    public interface ISabyService
    {
        Task<bool> InstallAsync();
    }
}
