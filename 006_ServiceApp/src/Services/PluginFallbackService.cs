/*
 * Lists plugins from a remote repository and installs or updates one plugin through an updater,
 * blocking on each asynchronous updater call. The constructor reads the plugin base URL from the
 * app config and the executing assembly's version once, and both methods reuse them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UpdateService.Interfaces;
using UpdateService.Models;
using UpdateService.Models.DTOs;
using UpdateService.UpdateManager;
using ServiceApp.Infrastructure;
using System.Reflection;

namespace ServiceApp.Services;

public class PluginFallbackService
{
    private readonly IUpdater _updater;
    private readonly string _baseUrl;
    private readonly Version _mainAppVersion;

    public PluginFallbackService()
    {
        _updater = new Updater();
        _baseUrl = DatabaseHelper.GetAppConfig().PluginBaseUrl;
        // Falls back to 0.0.0 when the assembly carries no version.
        _mainAppVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version("0.0.0");
    }
    
    public List<Plugin> GetPlugins()
    {
        var repository = _updater.GetRepository(_baseUrl).GetAwaiter().GetResult();

        // A missing repository or plugin list gives an empty list, so callers never get null.
        if (repository?.Plugins == null)
            return [];

        // Возвращаем список плагинов
        return repository.Plugins;
    }
    
    public (bool Success, string Message) InstallOrUpdatePlugin(Plugin plugin)
    {
        // Each plugin is placed in its own folder, Plugins/<plugin name>, under the application
        // base directory.
        var applicationInfo = new ApplicationInfo(
            Path.Combine(AppContext.BaseDirectory, "Plugins", plugin.Name),
            _baseUrl,   // получаем базовый url до каталога с обновлениями
            plugin.Name,
            "default",
            plugin.Id, 
            _mainAppVersion,           // версия приложения - по ней будет проверяться, нужно ли обновление приложения или нет
            null
        );

        var response = 
            _updater.CheckForUpdates(applicationInfo).GetAwaiter().GetResult();

        // Success carries the response's IsNeedToRestartApp flag.
        return (response.IsNeedToRestartApp, response.Message);
    }
}
