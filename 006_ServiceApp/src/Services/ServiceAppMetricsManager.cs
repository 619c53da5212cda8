/*
 * Gathers application telemetry and pushes it to the metrics service under the "app_data" path.
 * StartCollectingMetrics starts a background loop that builds and sends a payload every five
 * minutes until Dispose cancels the shared token source. Each payload combines the repository's
 * stored machine info, the assembly version, App.ApplicationId and the App plugin list. It is then
 * passed to ServiceControllerMetricsCollector, which adds the controller service state.
 * GetMetricsSnapshotJsonAsync builds the same payload on demand and returns it as JSON instead of
 * sending it.
 */
using Service.Sdk.Models.Metrics;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;

namespace ServiceApp.Services;

public class ServiceAppMetricsManager : IServiceAppMetricsManager
{
    readonly IAppMetricRepository _appMetricRepository;
    readonly ILoggerService _loggerService;
    readonly IMetricsService _metricsService;
    readonly ServiceControllerMetricsCollector _telemetryCollector;


    /// <summary>
    /// The same five-minute wait follows both a successful round and a failed one.
    /// </summary>
    private readonly TimeSpan _interval = TimeSpan.FromMinutes(5.0);
    private const string _serviceAppMetricsPath = "app_data";
    /// <summary>
    /// Shared by the loop and Dispose; cancelling it is the only way the loop ends.
    /// </summary>
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private bool _disposed;

    public ServiceAppMetricsManager(
        IAppMetricRepository metricRepository,
        ILoggerService loggerService,
        IMetricsService metricsService,
        ServiceControllerMetricsCollector telemetryCollector)
    {
        _appMetricRepository = metricRepository;
        _loggerService = loggerService;
        _metricsService = metricsService;
        _telemetryCollector = telemetryCollector;
    }

    /// <summary>
    /// Отправка метрик о состоянии ПО
    /// </summary>
    public void StartCollectingMetrics()
    {
        // The task is not awaited, so the call returns at once. Each further call starts another
        // loop bound to the same token.
        Task.Run(() => CollectAndSendMetricsLoopAsync(_cts.Token));
    }

    private async Task CollectAndSendMetricsLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                _loggerService.Info("Начало сбора и отправки метрик для ServiceApp...");
                await CollectAndSendMetricsAsync();
                // This delay and the one after a failed round are the only awaits that observe the
                // token. Cancelling during this one throws OperationCanceledException, which ends the loop.
                await Task.Delay(_interval, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception e)
            {
                // Any other error is logged, and the loop waits as after a good round; a cancel during
                // that wait ends the loop through the while condition.
                _loggerService.Error("Ошибка при выполнении сбора и отправки метрик", e);
                // WhenAny over a single delay completes without rethrowing when that delay is
                // cancelled, so no exception escapes the catch block. The while condition then
                // sees the cancellation and ends the loop.
                await Task.WhenAny(Task.Delay(_interval, cancellationToken));
            }
        }
    }

    /// <inheritdoc />
    public async Task CollectAndSendMetricsAsync()
    {
        var metrics = await BuildMetricsPayloadAsync();
        // Null means the application fields could not be gathered, so nothing is sent this round.
        // Exceptions from the collector or from SendMetricAsync are not caught here and reach the
        // caller; the loop logs them.
        if (metrics == null)
        {
            _loggerService.Info("Не удалось осуществить сбор метрик, отправка не будет выполнена");
            return;
        }

        await _metricsService.SendMetricAsync(metrics, _serviceAppMetricsPath);
    }

    /// <summary>
    /// Метрики ровно как при отправке на сервер.
    /// </summary>
    public async Task<string?> GetMetricsSnapshotJsonAsync(CancellationToken cancellationToken = default)
    {
        // The token is checked only here; building the payload itself is not cancellable.
        cancellationToken.ThrowIfCancellationRequested();
        var metrics = await BuildMetricsPayloadAsync();
        if (metrics == null)
            return null;
        var json = metrics.GetJson();
        // An empty JSON string is treated like a failed build, so callers get null in both cases.
        return string.IsNullOrEmpty(json) ? null : json;
    }

    private async Task<IMetrics?> BuildMetricsPayloadAsync()
    {
        // Load sits outside the try, so a repository exception propagates instead of producing
        // null. A null result would instead fail at the OsVersion line inside the try and be
        // caught.
        var metric = _appMetricRepository.Load();

        var telemetryMetrics = new AppMetrics();
        try
        {
            telemetryMetrics.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            telemetryMetrics.ComputerId = App.ApplicationId;
            telemetryMetrics.LegalPersonId = App.ApplicationId;
            // For example, three plugins with two launched give a three-item module list and an
            // ActiveModulesCount of 2.
            telemetryMetrics.InstalledModules = App.Plugins.Select(p => p.PageName).ToList();
            telemetryMetrics.OsVersion = metric.OsVersionInfo;
            telemetryMetrics.CpuName = metric.CpuName;
            telemetryMetrics.TotalRam = metric.TotalRam;
            telemetryMetrics.ActiveModulesCount = App.Plugins.Count(p => p.IsLaunched);
        }
        catch (Exception e)
        {
            _loggerService.Error("Произошла ошибка при сборе метрик для ServiceApp", e);
            return null;
        }

        // The collector fills the controller fields on this same object and returns it.
        return await _telemetryCollector.GetServiceControllerMetricsAsync(telemetryMetrics);
    }

    public void Dispose()
    {
        // Makes repeated Dispose calls harmless.
        if (_disposed) return;
        _cts?.Cancel();
        _cts?.Dispose();
        _disposed = true;
    }
}
