/*
 * Sends an IMetrics payload asynchronously to the given path.
 */
namespace Service.Sdk.Interface;

public interface IMetricsService
{
    Task SendMetricAsync(IMetrics metrics, string path);
}
