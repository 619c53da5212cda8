/*
 * Supplies a metrics snapshot as JSON by passing the call and its cancellation token straight to
 * the injected metrics manager, with no caching or formatting of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using ServiceApp.Interfaces;

namespace ServiceApp.Services.Diagnostics;

/// <summary>
/// Реализация поставщика снимка метрик: делегирует сбор в IServiceAppMetricsManager.
/// </summary>
public class MetricsSnapshotProvider : IMetricsSnapshotProvider
{
    private readonly IServiceAppMetricsManager _metricsManager;

    public MetricsSnapshotProvider(IServiceAppMetricsManager metricsManager)
    {
        _metricsManager = metricsManager;
    }

    public Task<string> GetSnapshotJsonAsync(CancellationToken cancellationToken = default)
    {
        return _metricsManager.GetMetricsSnapshotJsonAsync(cancellationToken);
    }
}
