using LiteDB;
using ServiceApp.Models;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Brings a stored update interval to milliseconds. Earlier builds stored it in minutes, and a value
/// under 1000 cannot be a millisecond interval (a check every second or more often), so it is taken
/// as minutes: 10 becomes 600000. A missing settings block or a zero or negative interval, which
/// PeriodicTimer rejects, gets the default. A changed value is written back into the stored document,
/// so the migration happens once.
/// </summary>
public static class UpdateIntervalMigration
{
    private const int MinutesBelow = 1000;

    public static AppConfig Apply(ILiteCollection<BsonDocument> collection, AppConfig config)
    {
        var interval = config.UpdateConfig?.UpdateCheckInterval ?? 0;
        var migrated = interval <= 0
            ? UpdateConfig.DefaultUpdateCheckInterval
            : interval < MinutesBelow
                ? interval * 60_000
                : interval;

        if (config.UpdateConfig != null && migrated == interval)
            return config;

        config.UpdateConfig ??= new UpdateConfig();
        config.UpdateConfig.UpdateCheckInterval = migrated;

        // Only this field of the raw document is changed, so fields this build does not know stay as
        // they are.
        var document = collection.FindById(config.Id);
        if (document != null)
        {
            if (document["UpdateConfig"] is BsonDocument updateConfig)
                updateConfig["UpdateCheckInterval"] = migrated;
            else
                document["UpdateConfig"] = BsonMapper.Global.ToDocument(config.UpdateConfig);
            collection.Update(document);
        }

        return config;
    }
}
