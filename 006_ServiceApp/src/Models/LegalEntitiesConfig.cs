using Newtonsoft.Json;

namespace ServiceApp.Models
{
    /// <summary>
    /// Настройки отправки записей участника (юр. лиц) на api-node.
    /// Часть <see cref="AppConfig"/>, подтягивается с сервера обновлением конфигурации.
    /// </summary>
    public class LegalEntitiesConfig
    {
        /// <summary>
        /// Интервал проверки и отправки записей юр. лиц в минутах...
        /// </summary>
        [JsonProperty("sendIntervalMinutes")]
        public int SendIntervalMinutes { get; set; } = 5;
    }
}
