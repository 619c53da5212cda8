/*
 * Builds diagnostic Software entries from the plugin list returned by the plugin service, and
 * installs or updates one plugin chosen by its id. Running state comes from the shared App.Plugins
 * collection, where loaded assemblies are matched to catalog entries by their GuidAttribute value.
 * Installed state also comes from a DLL file under the Plugins folder of the application base
 * directory. After an install, App.Plugins is rebuilt through the loader delegate, and the
 * launched ids captured just before are applied again to the new instances. Either public method
 * logs a failure and returns an empty list or a failed response.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using Service.Sdk.Models.Events;
using UpdateService.Models.DTOs;
using System.IO;

namespace ServiceApp.Services.SoftwareServices.Providers;

public class DynamicModuleProvider : IDynamicModuleProvider
{
    private readonly IServiceAppPluginService _pluginService;
    private readonly ILoggerService _loggerService;
    /// <summary>
    /// Produces the reloaded plugin list; the public constructor binds it to
    /// PluginManager.LoadPluginsFromDirectory.
    /// </summary>
    private readonly Func<List<PluginAssemblyData>> _loadPluginsFromDirectory;

    public DynamicModuleProvider(IServiceAppPluginService pluginService, ILoggerService loggerService)
        : this(pluginService, loggerService, PluginManager.LoadPluginsFromDirectory)
    {
    }

    /// <summary>
    /// Accepts any loader delegate in place of the directory scan that the public constructor uses.
    /// </summary>
    internal DynamicModuleProvider(
        IServiceAppPluginService pluginService,
        ILoggerService loggerService,
        Func<List<PluginAssemblyData>> loadPluginsFromDirectory)
    {
        _pluginService = pluginService;
        _loggerService = loggerService;
        _loadPluginsFromDirectory = loadPluginsFromDirectory;
    }

    /// <summary>
    /// A null list from the service counts as empty; entries with a blank Id or Name are dropped,
    /// and any exception yields an empty array after logging.
    /// </summary>
    public async Task<IReadOnlyList<Software>> GetModulesAsync()
    {
        try
        {
            var plugins = await _pluginService.GetPlugins() ?? [];

            return plugins
                .Where(ShouldIncludeInDiagnostics)
                .Select(ToSoftware)
                .ToList();
        }
        catch (Exception ex)
        {
            _loggerService.Error("Не удалось загрузить модули из CDN для диагностики.", ex);

            return Array.Empty<Software>();
        }
    }

    public async Task<SoftwareResponse> InstallOrUpdateAsync(Software software)
    {
        // The key is the AssemblyId that ToSoftware stored; a null PluginData or a blank id fails
        // before the service is called.
        var assemblyId = software.PluginData?.AssemblyId;
        if (string.IsNullOrWhiteSpace(assemblyId))
        {
            return new SoftwareResponse(false, "Не удалось определить модуль для установки.");
        }

        try
        {
            var plugins = await _pluginService.GetPlugins() ?? [];
            // Catalog ids match regardless of case, so "abc" finds an entry with Id "ABC".
            var plugin = plugins.FirstOrDefault(p =>
                string.Equals(p.Id, assemblyId, StringComparison.OrdinalIgnoreCase));
            if (plugin == null)
            {
                return new SoftwareResponse(false, "Модуль не найден в репозитории.");
            }

            var result = await _pluginService.InstallOrUpdatePlugin(plugin);
            // The launched ids must be read before Clear, because the flags on the old instances
            // are lost once the list is replaced; RestoreLaunchedState then copies them onto the
            // freshly loaded objects.
            var launchedAssemblies = GetLaunchedAssemblyIds(App.Plugins);
            App.Plugins.Clear();
            App.Plugins = _loadPluginsFromDirectory();
            RestoreLaunchedState(App.Plugins, launchedAssemblies);

            // Here the GuidAttribute value is compared with plugin.Id by exact, case-sensitive
            // equality; the Installed status event is published only when a reloaded assembly
            // matches.
            var loadedPlugin = App.Plugins.FirstOrDefault(p =>
                p.Assembly?.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false)
                    .Cast<System.Runtime.InteropServices.GuidAttribute>()
                    .FirstOrDefault()?.Value == plugin.Id);
            if (loadedPlugin != null)
            {
                global::Service.Sdk.ModuleContext.EventPublisher.Publish(new ModuleStatusChangedEvent(
                    plugin.Id,
                    ModuleStatusEnum.Ok,
                    "Installed"));
            }

            // Success follows the result flag of InstallOrUpdatePlugin, and its message is passed
            // on.
            return new SoftwareResponse(result.Item1, result.Item2 ?? string.Empty);
        }
        catch (Exception ex)
        {
            _loggerService.Error($"Не удалось установить/обновить модуль '{software.Name}'.", ex);

            return new SoftwareResponse(false, "Не удалось установить модуль.");
        }
    }

    /// <summary>
    /// Id is needed to match loaded assemblies, and Name is needed to build the on-disk path.
    /// </summary>
    private static bool ShouldIncludeInDiagnostics(Plugin plugin)
    {
        return !string.IsNullOrWhiteSpace(plugin.Id) && !string.IsNullOrWhiteSpace(plugin.Name);
    }

    /// <summary>
    /// A running plugin counts as installed even without the DLL on disk. Not running with the file
    /// present gives Warning and Start; running gives Success and ShowDescription; neither gives
    /// NotInstalled and InstallExtensions. Version holds one of two fixed labels chosen by
    /// isInstalled.
    /// </summary>
    private static Software ToSoftware(Plugin plugin)
    {
        var isRunning = IsRunning(plugin);
        var isInstalled = isRunning || IsInstalledOnDisk(plugin);
        var status = GetStatus(isInstalled, isRunning);
        var actions = GetAvailableActions(isInstalled, isRunning);

        return new Software
        {
            Name = string.IsNullOrWhiteSpace(plugin.DisplayName) ? plugin.Name : plugin.DisplayName,
            Description = "Системный модуль ServiceApp",
            Type = SoftwareType.DynamicModule,
            Class = SoftwareClass.Module,
            Status = status,
            AvailableActions = actions,
            IsInstalled = isInstalled,
            IsRunning = isRunning,
            PluginData = new PluginData
            {
                AssemblyId = plugin.Id,
                Name = plugin.Name,
                Version = isInstalled ? "Установлен" : "Не установлен"
            }
        };
    }

    /// <summary>
    /// True only when a loaded entry's GUID equals plugin.Id, ignoring case, and that entry is
    /// flagged IsLaunched; an assembly that is loaded but not launched counts as not running.
    /// </summary>
    private static bool IsRunning(Plugin plugin)
    {
        return App.Plugins.Any(loadedPlugin =>
        {
            var assemblyId = GetAssemblyId(loadedPlugin);

            return assemblyId != null &&
                   string.Equals(assemblyId, plugin.Id, StringComparison.OrdinalIgnoreCase) &&
                   loadedPlugin.IsLaunched;
        });
    }

    /// <summary>
    /// Assemblies with no GuidAttribute or a blank value are skipped; the set ignores case, like
    /// the catalog comparisons.
    /// </summary>
    private static HashSet<string> GetLaunchedAssemblyIds(IEnumerable<PluginAssemblyData> plugins)
    {
        return plugins
            .Where(plugin => plugin.IsLaunched)
            .Select(GetAssemblyId)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every plugin is overwritten, so one whose id is not in the set, or that has no GUID, ends up
    /// with IsLaunched false.
    /// </summary>
    private static void RestoreLaunchedState(IEnumerable<PluginAssemblyData> plugins, HashSet<string> launchedAssemblyIds)
    {
        foreach (var plugin in plugins)
        {
            var assemblyId = GetAssemblyId(plugin);
            plugin.IsLaunched = assemblyId != null && launchedAssemblyIds.Contains(assemblyId);
        }
    }

    /// <summary>
    /// Null when Assembly is null or carries no GuidAttribute.
    /// </summary>
    private static string? GetAssemblyId(PluginAssemblyData plugin)
    {
        return plugin.Assembly?.GetCustomAttribute<GuidAttribute>()?.Value;
    }

    /// <summary>
    /// For Name "Foo" the checked file is Plugins/Foo/Foo.dll under AppContext.BaseDirectory.
    /// </summary>
    private static bool IsInstalledOnDisk(Plugin plugin)
    {
        var pluginPath = Path.Combine(AppContext.BaseDirectory, "Plugins", plugin.Name, $"{plugin.Name}.dll");

        return File.Exists(pluginPath);
    }

    private static SoftwareStatus GetStatus(bool isInstalled, bool isRunning)
    {
        if (!isInstalled)
        {
            return SoftwareStatus.NotInstalled;
        }

        return isRunning ? SoftwareStatus.Success : SoftwareStatus.Warning;
    }

    /// <summary>
    /// Uses the same three cases as GetStatus, one action for each.
    /// </summary>
    private static SoftwareAction GetAvailableActions(bool isInstalled, bool isRunning)
    {
        if (!isInstalled)
        {
            return SoftwareAction.InstallExtensions;
        }

        return isRunning ? SoftwareAction.ShowDescription : SoftwareAction.Start;
    }
}
