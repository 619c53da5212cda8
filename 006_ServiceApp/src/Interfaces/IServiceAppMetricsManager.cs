/*
 * Contract to start metric collection, collect and send metrics once, and return a JSON snapshot.
 */
namespace ServiceApp.Interfaces
{
    public interface IServiceAppMetricsManager
    {
        Task CollectAndSendMetricsAsync();
        void StartCollectingMetrics();
        Task<string> GetMetricsSnapshotJsonAsync(CancellationToken cancellationToken = default);
    }
}
