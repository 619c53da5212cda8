/*
 * Finds a plugin's .dll.config file under the Plugins folder of the front path read from app
 * config. It returns null if the name is blank, the front path is missing or the file does not
 * exist.
 */
using System;
using System.IO;
using ServiceApp.Interfaces;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Определяет путь к конфигурационному файлу плагина в каталоге Plugins фронта.
/// </summary>
public class PluginConfigPathResolver : IPluginConfigPathResolver
{
    private const string PluginsSubdir = "Plugins";

    private readonly IAppConfigRepository _appConfigRepository;

    public PluginConfigPathResolver(IAppConfigRepository appConfigRepository)
    {
        _appConfigRepository = appConfigRepository;
    }

    /// <summary>
    /// Возвращает путь к файлу .dll.config плагина или null, если файл не найден.
    /// </summary>
    public string GetConfigPath(string assemblyName)
    {
        if (string.IsNullOrWhiteSpace(assemblyName))
            return null;

        var pluginName = assemblyName.Trim();

        // Drops a trailing ".dll" in any case, so "Foo.DLL" gives the folder Foo and the file
        // Foo.dll.config.
        if (pluginName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            pluginName = pluginName.Substring(0, pluginName.Length - 4);

        // Config is loaded on every call, and a null anywhere in the chain yields null.
        var frontPath = _appConfigRepository.Load()?.SoftwareConfig?.IikoFrontPath?.Trim();

        if (string.IsNullOrEmpty(frontPath))
            return null;

        // With front path "C:\Front\" and plugin Foo, this gives C:\Front\Plugins\Foo.
        var pluginDirectory = Path.Combine(
            Path.Combine(frontPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), PluginsSubdir),
            pluginName);

        var configFileName = pluginName + ".dll.config";
        var configPath = Path.Combine(pluginDirectory, configFileName);

        if (!File.Exists(configPath))
            return null;

        return configPath;
    }
}
