/*
 * Contract for loading and saving the persisted AppMetrics object.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface IAppMetricRepository
    {
        AppMetrics Load();
        void Save(AppMetrics appMetrics);
    }
}
