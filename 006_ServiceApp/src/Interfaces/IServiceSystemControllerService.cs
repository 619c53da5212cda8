/*
 * Contract to install, start and stop the service system controller, plus a silent
 * ensure-installed-and-running call, each returning a bool.
 */
namespace ServiceApp.Interfaces
{
    public interface IServiceSystemControllerService
    {
        Task<bool> InstallAsync();
        Task<bool> EnsureInstalledAndRunningSilentAsync();
        Task<bool> StartAsync();
        Task<bool> StopAsync();
    }
}
