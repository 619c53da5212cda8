/*
 * Checks for module updates periodically in the background and restarts the application after
 * updates are installed. StartAsync reads the check interval from the app config and starts a
 * PeriodicTimer loop on a linked cancellation source; each tick calls CheckAndUpdatePlugins.
 * StopAsync cancels that source, waits for the loop, then disposes the timer and the source.
 * CheckAndUpdatePlugins waits on the shared update semaphore, can first install the UTM module,
 * then asks the plugin service to update. An error in one check is logged and sent to Sentry, and
 * the loop continues.
 */
using Microsoft.Extensions.Hosting;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using Service.Sdk.Tools;

namespace ServiceApp.Services;

public class ModulesUpdateService(
    IServiceAppPluginService pluginService,
    IAppConfigRepository appConfigRepository,
    ILoggerService loggerService,
    ISentryService sentryService) : IModulesUpdateService, IHostedService
{
    private readonly IServiceAppPluginService _pluginService = pluginService;
    private readonly ISentryService _sentryService = sentryService;
    private readonly IAppConfigRepository _appConfigRepository = appConfigRepository;
    private readonly ILoggerService _loggerService = loggerService;

    private PeriodicTimer? _updateTimer;
    private CancellationTokenSource? _cts;
    private Task? _updateTask;
    /// <summary>
    /// Stops a second StartAsync from creating another loop, and lets StopAsync return at once when
    /// nothing was started.
    /// </summary>
    private bool _isRunning;

    #region IHostedService
    /// <summary>
    /// Вызывается при старте микросервиса, запускаем таймер регулярного обновления модулей
    /// </summary>
    /// <param name="cancellationToken"></param>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        if (_isRunning)
        {
            _loggerService.Info("ModulesUpdateService уже запущен.");
            return;
        }

        var config = _appConfigRepository.Load();
        // UpdateCheckInterval is in milliseconds; for example, 3600000 gives a one-hour period,
        // logged as 3600 sec. PeriodicTimer throws for a zero or negative period.
        var cfgUpdateTimer = TimeSpan.FromMilliseconds(config.UpdateConfig.UpdateCheckInterval);

        _loggerService.Info($"Запуск ModulesUpdateService (UpdateUrl = {config.PluginBaseUrl}). " +
                            $"Интервал проверки обновлений: {cfgUpdateTimer.TotalSeconds} сек.");

        _updateTimer = new PeriodicTimer(cfgUpdateTimer);
        // Linked to the host's token, so either host cancellation or StopAsync ends the loop.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _isRunning = true;

        _updateTask = Task.Run(async () =>
        {
            // The first check runs only after one full interval. On cancellation
            // WaitForNextTickAsync throws OperationCanceledException, which ends the task outside
            // the try block; StopAsync swallows it.
            while (await _updateTimer!.WaitForNextTickAsync(_cts.Token))
            {
                try
                {
                    await CheckAndUpdatePlugins();
                }
                catch (Exception ex)
                {
                    _loggerService.Error("Ошибка при проверке обновлений модулей", ex);
                    _sentryService.CaptureException(ex);
                }
            }
        }, _cts.Token);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (!_isRunning)
        {
            return;
        }

        _loggerService.Info("Остановка ModulesUpdateService...");

        // Cancel first so the loop leaves its wait. The timer and source are disposed only after
        // the loop task has finished.
        _cts?.Cancel();
        if (_updateTask != null)
        {
            try { await _updateTask; }
            catch (OperationCanceledException) { }
        }

        _updateTimer?.Dispose();
        _cts?.Dispose();
        _isRunning = false;
    }
    #endregion

    /// <summary>
    /// Проверка и обновление модулей
    /// </summary>
    /// <returns></returns>
    [LogAspect(FilePath = LogFileConfig.DefaultLogFileName)]
    public async Task CheckAndUpdatePlugins()
    {
        // Waits for UpdateSynchronization.UpdateSemaphore before any update work begins.
        await UpdateSynchronization.UpdateSemaphore.WaitAsync();
        using var scope = new UpdateRunScope(_loggerService);

        using var trackTime = _sentryService.BeginTransaction("UpdatePlugins", "Update");

        _loggerService.Info("🔁 Проверка обновлений модулей...");

        trackTime.AddBreadcrumb(new Dictionary<string, string>(), "Start update timer", BreadcrumbType.User, "Updating modules and Service App");

        // Перед обновлением проверяем, не задана ли принудительная установка модуля УТМ?
        var appConfig = _appConfigRepository.Load();
        // When LastStartupInstallUtm is set, UtmModuleSilentInstaller runs before every plugin
        // update check, not only the first one.
        if (appConfig.LastStartupInstallUtm)
        {
            _loggerService.Info("🔁 Установка или обновление модуля УТМ...");
            UtmModuleSilentInstaller.TryInstallOrUpdateUtmModule(_loggerService);
        }

        _loggerService.Info("🔁 Проверка обновлений модулей...");

        trackTime.AddBreadcrumb(new Dictionary<string, string>(), "Start update timer", BreadcrumbType.User,
            "Updating modules and Service App");

        // обновления
        var (isUpdated, message) = await _pluginService.UpdatePlugins(trackTime);
        if (isUpdated)
        {
            _loggerService.Info("✅ Модули обновлены: " + message);
            _loggerService.Info("🔁 Перезапуск приложения после обновления модулей...");
            // A restart happens only when UpdatePlugins reports an update; otherwise only the
            // message is logged.
            RestartManager.RestartApplication(minimized: true);
        }
        else
        {
            _loggerService.Info("ℹ️ Модули не обновлялись: " + message);
        }
    }
}
