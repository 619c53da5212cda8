using Service.Sdk.Interface;
using ServiceApp.Services;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Installs or updates the UTM module from the module repository without any window.
/// </summary>
public static class UtmModuleSilentInstaller
{
    /// <summary>
    /// True when the module was installed, updated or already current; false when the repository
    /// has no such module or the install failed.
    /// </summary>
    public static bool TryInstallOrUpdateUtmModule(ILoggerService logger)
    {
        try
        {
            var pluginService = new PluginFallbackService();
            var plugin = pluginService.GetPlugins().FirstOrDefault(p =>
                string.Equals(p.Id, UtmModuleIdentifiers.AssemblyId, StringComparison.OrdinalIgnoreCase));
            if (plugin == null)
            {
                logger.Info("Модуль УТМ не найден в репозитории модулей.");
                return false;
            }

            var (updated, message) = pluginService.InstallOrUpdatePlugin(plugin);
            logger.Info(updated
                ? "Модуль УТМ установлен или обновлён: " + message
                : "Модуль УТМ уже актуален: " + message);
            return true;
        }
        catch (Exception ex)
        {
            logger.Error("Ошибка установки модуля УТМ", ex);
            return false;
        }
    }
}
