/*
 * Adds the state of the SAControllerService and two timestamps to an AppMetrics object. Each call
 * first snapshots the last successful probe time and send time under a lock, then probes through
 * the checker. On success it stores the current time as the last successful probe; on failure it
 * reports the stored time instead. The send timestamp changes only through RecordSuccessfulSend,
 * which callers invoke separately.
 */
using Service.Sdk.Interface;
using ServiceApp.Models.Enums;
using ServiceApp.Services.SoftwareServices.Checkers;
using Service.Sdk.Models;
using Service.Sdk.Models.Metrics;
using ServiceApp.Infrastructure;
using System;
using System.Globalization;
using System.Threading.Tasks;
using ServiceApp.Interfaces;

namespace ServiceApp.Services;

/// <summary>
/// Собирает полный набор параметров метрик: приложение + состояние <c>SAControllerService</c>.
/// </summary>
public sealed class ServiceControllerMetricsCollector
{
    public const string SaControllerServiceName = "SAControllerService";

    /// <summary>
    /// The field is typed as the interface, but the constructor only accepts the concrete
    /// ServiceSystemControllerChecker.
    /// </summary>
    private readonly ISoftwareChecker _serviceSystemControllerChecker;
    private readonly ILoggerService _logger;
    /// <summary>
    /// Guards both timestamps so reads and writes from concurrent callers do not interleave.
    /// </summary>
    private readonly object _gate = new();
    private DateTimeOffset? _lastSuccessfulServiceProbe;
    private DateTimeOffset? _lastSuccessfulSend;

    public ServiceControllerMetricsCollector(
        ServiceSystemControllerChecker serviceSystemControllerChecker,
        ILoggerService logger)
    {
        _serviceSystemControllerChecker = serviceSystemControllerChecker;
        _logger = logger;
    }

    /// <summary>
    /// Вызывать только после успешной отправки метрик на сервер.
    /// </summary>
    public void RecordSuccessfulSend()
    {
        lock (_gate)
        {
            _lastSuccessfulSend = DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Дополняет метрики: установлена ли служба, запущена ли, код статуса, временные метки успешного опроса SCM и успешной отправки.
    /// При временном сбое SCM метка успешного опроса берётся из прошлого успешного опроса.
    /// </summary>
    public async Task<IMetrics> GetServiceControllerMetricsAsync(AppMetrics inner)
    {
        // Captured before the probe, so a failed probe can fall back to the earlier success time.
        string? previousProbeIso;
        string? previousSendIso;
        lock (_gate)
        {
            // The "O" format is ISO 8601 round-trip; UtcNow values carry the offset +00:00.
            previousProbeIso = _lastSuccessfulServiceProbe?.ToString("O", CultureInfo.InvariantCulture);
            previousSendIso = _lastSuccessfulSend?.ToString("O", CultureInfo.InvariantCulture);
        }

        // The lock is not held across this await. Overlapping calls may both probe, and whichever
        // succeeds last sets the stored time.
        var probe = await ProbeServiceAsync(SaControllerServiceName);

        string probeSuccessIso;
        if (probe.QuerySucceeded)
        {
            var now = DateTimeOffset.UtcNow;
            lock (_gate)
            {
                _lastSuccessfulServiceProbe = now;
            }

            probeSuccessIso = now.ToString("O", CultureInfo.InvariantCulture);
        }
        else
        {
            // A failed probe with no earlier success yields an empty string.
            probeSuccessIso = previousProbeIso ?? string.Empty;
        }

        // Reports the send recorded before this call, since the current payload has not been sent
        // yet.
        var sendSuccessIso = previousSendIso ?? string.Empty;

        inner.SaControllerServiceInstalled = probe.Installed;
        inner.SaControllerServiceRunning = probe.Running;
        inner.SaControllerServiceStatus = probe.Status.ToString();
        inner.LastSuccessfulServiceMetricsCollection = probeSuccessIso;
        inner.LastSuccessfulMetricsSend = sendSuccessIso;
        return inner;
    }

    private async Task<SaControllerProbeResult> ProbeServiceAsync(string serviceName)
    {
        try
        {
            // serviceName appears only in the log message; the checker itself decides which
            // service it queries.
            var serviceSoftware = await _serviceSystemControllerChecker.CheckAsync();
            return new SaControllerProbeResult(true, serviceSoftware.IsInstalled, serviceSoftware.IsRunning, serviceSoftware.Status);
        }
        catch (Exception ex)
        {
            _logger.Error(
                $"Не удалось получить состояние службы {serviceName} (доступ, временный сбой SCM)",
                ex);
            // After a failure, Installed and Running read false and Status is Warning. A reader
            // can tell this apart from a service that is truly absent only by the stale or empty
            // probe timestamp.
            return new SaControllerProbeResult(false, false, false, SoftwareStatus.Warning);
        }
    }
}
