/*
 * Contract to list plugins and to install or update them; each update call returns a flag paired
 * with a string.
 */
using Service.Sdk.Interface;
using UpdateService.Models.DTOs;

namespace ServiceApp.Interfaces
{
    public interface IServiceAppPluginService
    {
        Task<List<Plugin>> GetPlugins();
        Task<(bool, string)> UpdatePlugins(ISentryTransactionTools tools);
        Task<(bool, string)> InstallOrUpdatePlugin(Plugin plugin);
    }
}
