/*
 * Keeps data for loaded plugins in memory, keyed by AssemblyId, with at most one entry per key.
 */
using System.Collections.Generic;
using ServiceApp.Interfaces;
using ServiceApp.Models;

namespace ServiceApp.Services;

/// <summary>
/// Хранит список загруженных плагинов с ключом совпадающим с названием сборки плагина.
/// </summary>
public class PluginsDataService : IPluginsDataService
{
    private readonly Dictionary<string, PluginData> _pluginInfos  = new();

    public PluginsDataService()
    {
    }

    public IEnumerable<PluginData> GetAllPlugins()
    {
        // Returns the dictionary's live value collection, so later additions or removals show
        // through it.
        return _pluginInfos.Values;
    }

    public void AddOrUpdatePluginData(PluginData plugin)
    {
        // A null plugin or an empty AssemblyId is ignored without error.
        if (plugin == null || string.IsNullOrEmpty(plugin.AssemblyId))
        {
            return;
        }
            
        // An existing entry with the same AssemblyId is replaced.
        _pluginInfos[plugin.AssemblyId]  = plugin;
    }

    public bool TryGetPluginData(string assemblyId , out PluginData plugin)
    {
        return _pluginInfos.TryGetValue(assemblyId , out plugin);
    }

    public void RemovePluginData(string assemblyId)
    {
        // Removing an unknown id leaves the dictionary unchanged.
        _pluginInfos.Remove(assemblyId);
    }
}
