/*
 * Lists, installs and updates plugin modules by sending requests to an IUpdater against the
 * repository URL read from the app config. GetPlugins fetches the repository's plugin list.
 * InstallOrUpdatePlugin asks the updater to check one plugin in a folder under Plugins beside the
 * app. UpdatePlugins does the same for each module loaded in App.Plugins and then sums up the
 * results. Each step adds breadcrumbs to a Sentry transaction; the first two methods take it from
 * HandleErrorsAttribute.CurrentTransaction and dispose it, while UpdatePlugins gets it from its
 * caller and leaves it open.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using Newtonsoft.Json;
using Service.Sdk.Interface;
using UpdateService.Interfaces;
using UpdateService.Models;
using UpdateService.Models.DTOs;
using UpdateService.UpdateManager;

namespace ServiceApp.Services
{
    public class PluginService : IServiceAppPluginService
    {
        /// <summary>
        /// All repository and update requests go through this instance, so the second constructor
        /// can inject a substitute for tests.
        /// </summary>
        private readonly IUpdater _updater;

        private readonly string _baseUrl;

        private readonly ISentryService _sentryService;

        /// <summary>
        /// Passed to the updater with every plugin check as the host application's version.
        /// </summary>
        private readonly Version _mainAppVersion;

        private readonly ILoggerService _loggerService;

        public PluginService(IAppConfigRepository appConfigRepository, ILoggerService loggerService, ISentryService sentryService)
        {
            // The config is read once here, so a later change to PluginBaseUrl is not seen by this
            // instance.
            _baseUrl = appConfigRepository.Load().PluginBaseUrl;
            _sentryService = sentryService;
            _updater = new Updater();
            // Falls back to 0.0.0 when the assembly or its version is null, so the field is never
            // null.
            _mainAppVersion = Assembly.GetExecutingAssembly()?.GetName().Version ?? new Version("0.0.0");
            _loggerService = loggerService;
        }

        /// <summary>
        /// Конструктор в котором можно подменить инстанс Updater, что бы можно было тестировать
        /// </summary>
        /// <param name="appConfigRepository"></param>
        /// <param name="loggerService"></param>
        /// <param name="sentryService"></param>
        /// <param name="updater"></param>
        public PluginService(IAppConfigRepository appConfigRepository, ILoggerService loggerService, ISentryService sentryService, IUpdater updater)
        {
            _baseUrl = appConfigRepository.Load().PluginBaseUrl;
            _sentryService = sentryService;
            _mainAppVersion = Assembly.GetExecutingAssembly()?.GetName().Version ?? new Version("0.0.0");
            _loggerService = loggerService;
            _updater = updater;
        }

        /// <summary>
        /// Получаем все Plugins с репозитария
        /// </summary>
        [HandleErrors]
        public async Task<List<Plugin>> GetPlugins()
        {
            // This may be null, so every use below goes through the null-conditional operator.
            var sentry = HandleErrorsAttribute.CurrentTransaction;
            var data = new Dictionary<string, string>() { { "baseUrl", _baseUrl } };
            sentry?.AddBreadcrumb(data: data, message: $"Start getting repository of modules", category: Service.Sdk.Tools.BreadcrumbType.Http, type: "Start");

            try
            {
                var response = await _updater.GetRepository(_baseUrl);
                // A null response and a response with a null list both end in an empty list, so
                // callers never get null.
                if (response?.Plugins != null)
                {
                    sentry?.AddBreadcrumb(data: new Dictionary<string, string>() { { "ModulesCount", response.Plugins.Count.ToString() } }, message: $"Modules fetched", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Data");
                    return response.Plugins;
                }

                _loggerService.Info("Репозиторий пуст или null");
                return [];
            }
            finally
            {
                // The finally block disposes the transaction on the normal return, on the empty
                // case and when GetRepository throws.
                sentry?.Dispose();
            }
        }

        /// <summary>
        /// Установить или обновить плагин
        /// </summary>
        /// <param name="plugin">Плагин для установки</param>
        /// <returns>Нужен ли перезапуск приложения и сообщение (если есть)</returns>
        [HandleErrors]
        public async Task<(bool, string)> InstallOrUpdatePlugin(Plugin plugin)
        {
            var sentry = HandleErrorsAttribute.CurrentTransaction;
            var data = new Dictionary<string, string>() { { "baseUrl", _baseUrl } };
            sentry?.AddBreadcrumb(data: data, message: $"Start update module {plugin.Name}", category: Service.Sdk.Tools.BreadcrumbType.Http, type: "Start");

            try
            {
                // The module folder is the app base directory plus Plugins plus the plugin name;
                // for example, a plugin named Reports maps to <base>/Plugins/Reports.
                var pathToModule = Path.Combine(AppContext.BaseDirectory, "Plugins", plugin.Name);

                var applicationInfo = new ApplicationInfo(pathToModule, _baseUrl, plugin.Name, "default", plugin.Id, _mainAppVersion);
                sentry?.AddBreadcrumb(data: new Dictionary<string, string>() { { "PathToModule", pathToModule }, { "ApplicationInfo", JsonConvert.SerializeObject(applicationInfo) } }, message: $"Set up to update", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Updating");

                // Only IsNeedToRestartApp and Message from this response reach the caller; Status
                // and Data go only into the breadcrumb.
                var response = await _updater.CheckForUpdates(applicationInfo);

                sentry?.AddBreadcrumb(data: new Dictionary<string, string>() { { "Status", response.Status.ToString() }, { "Data", JsonConvert.SerializeObject(response.Data) }, { "Message", response.Message } }, message: $"Update Success", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Updating");

                // The version logged is read from applicationInfo after the check, not from the
                // response.
                _loggerService.Info($"Модуль установлен или обновлен {applicationInfo.ApplicationName} - {applicationInfo.ApplicationLastAvailableVersion}");

                return (response.IsNeedToRestartApp, response.Message);
            }
            finally
            {
                // Disposed in finally, as in GetPlugins, so the transaction is closed even when
                // the check throws.
                sentry?.Dispose();
            }
        }

        /// <summary>
        /// Обновить все установленные модули
        /// </summary>
        /// <param name="sentry">Транзакция с сентри</param>
        /// <returns>Нужен ли перезапуск приложения и сообщение (если есть)</returns>
        [HandleErrors]
        public async Task<(bool, string)> UpdatePlugins(ISentryTransactionTools sentry)
        {
            // The transaction belongs to the caller; this method adds a child span and breadcrumbs
            // but never disposes it.
            sentry.StartChild(sentry.Name, "ModulesUpdate");

            var data = new Dictionary<string, string>() { { "baseUrl", _baseUrl } };
            sentry.AddBreadcrumb(data: data, message: $"Start updating all modules", category: Service.Sdk.Tools.BreadcrumbType.Http, type: "Start");

            var responses = new List<Response<Assembling>>();

            // With no loaded modules the method returns before any updater call, reporting no
            // restart.
            if (App.Plugins.Count == 0)
            {
                _loggerService.Info("При обновлении не найдено установленных модулей");
                return (false, "Установленных модулей не найдено");
            }

            foreach (var plugin in App.Plugins)
            {
                // A module whose assembly failed to load has no name or id to update by.
                if (plugin.Assembly == null)
                    continue;

                var pluginName = plugin.Assembly.GetName().Name;
                // The id is the value of the assembly's GuidAttribute, or null when the assembly
                // has none.
                var assemblyId = plugin.Assembly.GetCustomAttributes(typeof(GuidAttribute), false).Cast<GuidAttribute>().FirstOrDefault()?.Value;
                // A null assembly name becomes an empty segment, so the path points at the Plugins
                // folder itself.
                var pathToModule = Path.Combine(AppContext.BaseDirectory, "Plugins", pluginName ?? "");

                var applicationInfo = new ApplicationInfo(pathToModule, _baseUrl, pluginName, "default", assemblyId, _mainAppVersion);
                sentry.AddBreadcrumb(data: new Dictionary<string, string>() { { "ModuleName", pluginName ?? string.Empty }, { "AssemblyId", assemblyId }, { "PluginPath", pathToModule }, { "ApplicationInfo", JsonConvert.SerializeObject(applicationInfo) } }, message: $"Set up to update", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Updating");

                // Plugins are checked one at a time, each awaited before the next starts.
                var response = await _updater.CheckForUpdates(applicationInfo);

                sentry.AddBreadcrumb(data: new Dictionary<string, string>() { { "Status", response.Status.ToString() }, { "Data", JsonConvert.SerializeObject(response.Data) }, { "Message", response.Message } }, message: $"Update Success for Module {pluginName}", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Updating");

                responses.Add(response);
            }

            // A module counts as updated only when its response asks for an app restart.
            var successUpdatedPluginsCount = responses.Count(x => x.IsNeedToRestartApp);

            // The total here is App.Plugins.Count, which includes modules skipped for a null
            // assembly. With 3 loaded modules and 2 restart responses the message reports 2
            // updated; only 3 of 3 gives the all-updated message.
            string message = App.Plugins.Count == successUpdatedPluginsCount ? "Все модули успешно обновлены" : $"Было обновлено {successUpdatedPluginsCount} модулей";

            sentry.AddBreadcrumb(data: new Dictionary<string, string>() { { "successUpdatedPluginsCount", successUpdatedPluginsCount.ToString() }, { "Message", message } }, message: $"Update results", category: Service.Sdk.Tools.BreadcrumbType.Info, type: "Result");

            // Returns true when at least one module needs a restart, together with the summary
            // message.
            return (successUpdatedPluginsCount != 0, message);
        }
    }
}
