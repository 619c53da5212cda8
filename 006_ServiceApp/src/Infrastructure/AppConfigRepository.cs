/*
 * Loads and saves the single application configuration record, retrying each database call up to
 * three times with a blocking 200 ms pause between tries. Load reads the record by a fixed id and
 * passes any found record through UpdateIntervalMigration together with the raw
 * "serviceapp_config" collection. It falls back to defaults when nothing is stored or every try
 * fails. Save gives up silently after three failures and throws nothing to the caller.
 */
using System.Threading;
using LiteDB;
using ServiceApp.Models;
using Service.Sdk.Interface;

namespace ServiceApp.Infrastructure;

public class AppConfigRepository : Interfaces.IAppConfigRepository
{
    private readonly IDatabaseRepository<AppConfig> _appConfigRepository;
    private readonly ILiteCollection<BsonDocument> _configCollection;
    private readonly ILoggerService _loggerService;
    /// <summary>
    /// Fixed id, so the configuration always occupies one document, and defaults built by Load
    /// carry the same id.
    /// </summary>
    private readonly ObjectId _appConfigId = new("000000000000000000000001");
    
    public AppConfigRepository(IDatabaseRepository<AppConfig> appConfigRepository, IDatabaseService databaseService)
    {
        _appConfigRepository = appConfigRepository;
        _configCollection = databaseService.GetCollection<BsonDocument>("serviceapp_config");
    }

    public virtual AppConfig Load()
    {
        var defaultSettings = new AppConfig(_appConfigId);
        const int maxAttempts = 3;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                var settings = _appConfigRepository.GetById(_appConfigId);
                if (settings != null)
                {
                    return UpdateIntervalMigration.Apply(_configCollection, settings);
                }

                // A missing record is not retried; defaults are returned on the first try.
                return defaultSettings;
            }
            catch (Exception e)
            {
                App.Logger.Error($"Ошибка при получении данных {nameof(AppConfig)} из БД (попытка {attempt}/{maxAttempts})", e);
                // Only failed tries 1 and 2 sleep, so three failures block for about 400 ms in
                // total.
                if (attempt < maxAttempts)
                {
                    Thread.Sleep(200);
                }
            }
        }

        // Reached only after three exceptions.
        return defaultSettings;
    }

    public void Save(AppConfig settings)
    {
        const int maxAttempts = 3;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                _appConfigRepository.Update(settings);
                return;
            }
            catch (Exception e)
            {
                App.Logger.Error($"Ошибка при обновлении данных {nameof(AppConfig)} в БД (попытка {attempt}/{maxAttempts})", e);
                if (attempt < maxAttempts)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
