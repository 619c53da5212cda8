/*
 * Periodically checks a Velopack update feed and, when a release is found or already staged, backs
 * up plugins and applies it with a restart. Start creates a PeriodicTimer and a cancellation
 * source, then runs a background loop that calls CheckAndUpdateApplication on each tick. StopAsync
 * cancels that loop, waits for it and disposes both objects, and DisposeAsync just calls
 * StopAsync. Each check holds UpdateSynchronization.UpdateSemaphore for its whole run, so it
 * cannot overlap other code waiting on that semaphore.
 */
using Service.Sdk.Interface;
using Velopack;

namespace ServiceApp.Infrastructure;

public class ApplicationUpdater : IAsyncDisposable
{
    private readonly string _updateUrl;
    private ILoggerService _loggerService;
    private readonly TimeSpan _interval;
    private PeriodicTimer? _timer;
    private CancellationTokenSource? _cts;
    private Task? _updateTask;
    /// <summary>
    /// Makes a second Start log and return, and makes StopAsync on an idle updater do nothing.
    /// </summary>
    private bool _isRunning;

    /// <summary>
    /// Инициализация ApplicationUpdater
    /// </summary>
    /// <param name="updateUrl">Ссылка на обновление</param>
    /// <param name="interval">Интервал в мс.</param>
    /// <param name="loggerService"></param>
    public ApplicationUpdater(string updateUrl, int interval, ILoggerService loggerService)
    {
        _updateUrl = updateUrl;
        // The argument is in milliseconds, e.g. 60000 becomes 60 seconds, which Start logs as 60
        // sec.
        _interval = TimeSpan.FromMilliseconds(interval);
        _loggerService = loggerService;
    }


    /// <summary>
    /// Запускает обновление на основе интервала
    /// </summary>
    public void Start()
    {
        if (_isRunning)
        {
            _loggerService.Info(message: "Updater уже запущен.");
            return;
        }

        _loggerService.Info(message: $"Запуск ApplicationUpdater (UpdateUrl = {_updateUrl}). " +
                                     $"Интервал проверки обновлений: {_interval.TotalSeconds} сек.");

        // PeriodicTimer needs a positive interval, and its first tick comes one full interval
        // after Start, so no check runs immediately.
        _timer = new PeriodicTimer(_interval);
        _cts = new CancellationTokenSource();
        _isRunning = true;

        _updateTask = Task.Run(async () =>
        {
            // On cancellation WaitForNextTickAsync throws OperationCanceledException outside the
            // inner try, which ends the task as cancelled; StopAsync absorbs it.
            while (await _timer.WaitForNextTickAsync(_cts.Token))
            {
                try
                {
                    await CheckAndUpdateApplication();
                }
                catch (OperationCanceledException)
                {
                    _loggerService.Info(message: "Обновление было отменено (OperationCanceledException)");
                }
                catch (Exception e)
                {
                    _loggerService.Error(message: "Ошибка при обновлении приложения",exception: e);
                }
            }
        });
    }


    /// <summary>
    /// Останавливает обновление
    /// </summary>
    public async Task StopAsync()
    {
        if (!_isRunning)
        {
            return;
        }
        _loggerService.Info(message: "Остановка ApplicationUpdater...");

        _cts?.Cancel();

        if (_updateTask != null)
        {
            try
            {
                // Waiting for the loop first keeps the timer and token source from being disposed
                // while the loop still uses them.
                await _updateTask;
            }
            catch (OperationCanceledException)
            {
            }
        }

        _timer?.Dispose();
        _cts?.Dispose();

        _isRunning = false;
    }

    /// <summary>
    /// Обновление приложения: если обнаружена новая версия, загружаем обновления и обновляем приложение с перезапуском на новую версию
    /// </summary>
    public async Task CheckAndUpdateApplication()
    {
        await UpdateSynchronization.UpdateSemaphore.WaitAsync();
        try
        {
            _loggerService.Info(message: "🔍 Проверка обновлений приложения...");

            var channel = BuildInfo.Channel;
            _loggerService.Info(message: "BuildChannel: " + channel);
            var mgr = string.IsNullOrEmpty(channel) ? new UpdateManager(_updateUrl) : new UpdateManager(_updateUrl, new UpdateOptions()
            {
                ExplicitChannel = channel
            });

            // An update already downloaded but not yet applied is installed before the feed is
            // asked for anything new.
            var assetPendingRestart = mgr.UpdatePendingRestart;

            if (assetPendingRestart != null)
            {
                ApplyWithBackup(mgr, assetPendingRestart);
                return;
            }

            var newVersion = await mgr.CheckForUpdatesAsync();

            if (newVersion != null)
            {
                await mgr.DownloadUpdatesAsync(newVersion);
                ApplyWithBackup(mgr, newVersion.TargetFullRelease);
                return;
            }

            _loggerService.Info(message: "ℹ️ Новая версия приложения не найдена.");
        }
        catch (Exception e)
        {
            _loggerService.Error(message: "Ошибка при обновлении приложения", exception: e);
        }
        finally
        {
            // Released in finally so a failure in any step above cannot leave the semaphore held.
            UpdateSynchronization.UpdateSemaphore.Release();
        }
    }

    private void ApplyWithBackup(UpdateManager manager, VelopackAsset asset)
    {
        var version = asset.Version.ToString();
        // Plugins are backed up, tagged with the target version string, before the restart begins.
        PluginBackupManager.BackupPlugins(App.Locator, version);
        _loggerService.Info(message: $"🚀 Найдена новая версия {version}. Применение обновления и перезапуск...");
        // The restarted app receives --minimized as its only argument.
        manager.ApplyUpdatesAndRestart(asset, ["--minimized"]);
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }
}
