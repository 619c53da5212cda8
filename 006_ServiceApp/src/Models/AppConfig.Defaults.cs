using LiteDB;

namespace ServiceApp.Models
{
    public partial class AppConfig
    {
        /// <summary>
        /// Defaults until the stored config or the server's config says otherwise. The plugin
        /// repository address is a placeholder: a working one comes with the config.
        /// </summary>
        public AppConfig(ObjectId id)
        {
            Id = id;
            UpdateConfig = new UpdateConfig();
            SoftwareConfig = new SoftwareConfig();
            LegalEntitiesConfig = new LegalEntitiesConfig();
            PluginBaseUrl = "https://cdn.example/updates/plugins/";
            LogCleanupIntervalHours = 24;
        }
    }
}
