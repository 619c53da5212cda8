/*
 * Contract that returns the current metrics snapshot serialized as a JSON string, and can be
 * cancelled.
 */
namespace ServiceApp.Interfaces
{
    public interface IMetricsSnapshotProvider
    {
        Task<string> GetSnapshotJsonAsync(CancellationToken cancellationToken = default);
    }
}
