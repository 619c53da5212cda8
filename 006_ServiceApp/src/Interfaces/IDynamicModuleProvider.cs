/*
 * Contract that lists dynamic modules as Software items and installs or updates one.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface IDynamicModuleProvider
    {
        Task<IReadOnlyList<Software>> GetModulesAsync();
        Task<SoftwareResponse> InstallOrUpdateAsync(Software software);
    }
}
