/*
 * Contract for a store of PluginData keyed by assembly id, supporting listing, add-or-update,
 * try-lookup and removal.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface IPluginsDataService
    {
        IEnumerable<PluginData> GetAllPlugins();
        void AddOrUpdatePluginData(PluginData plugin);
        bool TryGetPluginData(string assemblyId, out PluginData plugin);
        void RemovePluginData(string assemblyId);
    }
}
