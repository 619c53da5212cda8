/*
 * Loads and saves a single AppMetrics record, wrapping each database call in up to three attempts
 * with a 200 ms pause between failures. Errors are logged, not thrown, so Load always returns a
 * value and Save never raises an exception.
 */
using JetBrains.Annotations;
using LiteDB;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;
using ServiceApp.Models;

namespace ServiceApp.Infrastructure;

public class AppMetricRepository : IAppMetricRepository
{
    private readonly IDatabaseRepository<AppMetrics> _appMetricRepository;
    private readonly ILoggerService _loggerService;
    /// <summary>
    /// Load reads only this id, and a new default carries it too, so saving that default targets
    /// the same document.
    /// </summary>
    private readonly ObjectId _appMetricsId = new ObjectId("000000000000000000000011");

    public AppMetricRepository(IDatabaseRepository<AppMetrics> appMetricRepository, ILoggerService loggerService)
    {
        _appMetricRepository = appMetricRepository;
        _loggerService = loggerService;
    }

    [PublicAPI]
    public virtual AppMetrics Load()
    {
        var defaultSettings = new AppMetrics(_appMetricsId);

        for (int i = 1; i <= 3; i++)
        {
            try
            {
                var savedSettings = _appMetricRepository.GetById(_appMetricsId);
                // A missing document (null) gives the default at once, with no retry.
                return savedSettings ?? defaultSettings;
            }
            catch (Exception e)
            {

                _loggerService.Error(message: $"Ошибка при получении данных AppMetrics из БД (попытка {i}/{3})", exception: e);
                if (i < 3)
                {
                    Thread.Sleep(200);
                }
            }
        }
        // Reached only after three failed reads.
        return defaultSettings;
    }

    [PublicAPI]
    public void Save(AppMetrics settings)
    {
        for (int i = 1; i <= 3; i++)
        {
            try
            {
                _appMetricRepository.Update(settings);
                break;
            }
            catch (Exception e)
            {
                // After the third failure the loop ends and the update is dropped without an
                // exception.
                _loggerService.Error(message: $"Ошибка при обновлении данных в БД (попытка {i}/{3})", exception: e);
                if (i < 3)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
