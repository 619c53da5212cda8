/*
 * Tests loading the app config from LiteDB. The first test shows a stored update check interval
 * coming back, and being written back, as milliseconds: 10 becomes 600,000 (10 × 60,000), 0
 * becomes the default, and 30,000 stays. The second starts from a record whose UpdateConfig is
 * null. It shows the defaults filled in and saved while PluginBaseUrl and a field unknown to the
 * model survive.
 */
using LiteDB;
using ServiceApp.Infrastructure;
using ServiceApp.Models;

namespace ServiceApp.Tests
{
    public class ConfigTests
    {
        [Theory]
        [InlineData(10, 600_000)]
        [InlineData(0, UpdateConfig.DefaultUpdateCheckInterval)]
        [InlineData(30_000, 30_000)]
        public void StoredIntervalIsMigratedToMillisecondsOnceAndSavedBack(int stored, int expected)
        {
            // The callback sets the interval on the config the store holds before Load reads it.
            var store = new ConfigStore(c => c.UpdateConfig.UpdateCheckInterval = stored);

            var loaded = store.Repository.Load();

            Assert.Equal(expected, loaded.UpdateConfig.UpdateCheckInterval);
            // The raw BSON record shows that the migrated value was saved, not just returned.
            var raw = store.Database.GetCollection<BsonDocument>("serviceapp_config").FindById(loaded.Id);
            Assert.Equal(expected, raw["UpdateConfig"]["UpdateCheckInterval"].AsInt32);
        }

        [Fact]
        public void RecordWithoutUpdateSettingsGetsTheDefaultsAndKeepsItsOtherFields()
        {
            // A LiteDB over a MemoryStream keeps the record in memory only.
            using var database = new LiteDatabase(new MemoryStream());
            var collection = database.GetCollection("serviceapp_config");
            // UpdateConfig is an explicit BSON null, and FieldOfANewerBuild has no property in the
            // model; the raw read at 354 shows the rewrite keeps it.
            collection.Insert(new BsonDocument
            {
                ["_id"] = new ObjectId("000000000000000000000001"),
                ["UpdateConfig"] = BsonValue.Null,
                ["PluginBaseUrl"] = "http://127.0.0.1:1/",
                ["FieldOfANewerBuild"] = "kept"
            });

            var config = DatabaseHelper.GetAppConfig(database);

            Assert.Equal(UpdateConfig.DefaultUpdateCheckInterval, config.UpdateConfig.UpdateCheckInterval);
            Assert.Equal("http://127.0.0.1:1/", config.PluginBaseUrl);
            var raw = collection.FindById(config.Id);
            Assert.Equal(UpdateConfig.DefaultUpdateCheckInterval, raw["UpdateConfig"]["UpdateCheckInterval"].AsInt32);
            Assert.Equal("kept", raw["FieldOfANewerBuild"].AsString);
        }
    }
}
