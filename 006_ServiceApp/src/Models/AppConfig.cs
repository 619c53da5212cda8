using LiteDB;
using Newtonsoft.Json;
using Service.Sdk.Interface;

namespace ServiceApp.Models
{
    /// <summary>
    /// Модель для хранения конфиграции апп
    /// </summary>
    public partial class AppConfig : IEntity
    {
        /// <summary>
        /// Конфигурационная модель
        /// </summary>
        public AppConfig() : this(new ObjectId("000000000000000000000001"))
        {

        }

        /// <summary>
        /// ID модели в БД. Для конфигурации указываем статичный Id = 000000000000000000000001
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }

        /// <summary>
        /// Участвует ли ПУ в фокус-группах
        /// </summary>
        [JsonProperty("isParticipateInFocusGroup")]
        public bool IsParticipateInFocusGroup { get; set; }

        /// <summary>
        /// Конфигурация обновления
        /// </summary>
        [JsonProperty("updateConfig")]
        public UpdateConfig? UpdateConfig { get; set; }

        /// <summary>
        /// Конфигурация программного обеспечения
        /// </summary>
        [JsonProperty("softwareConfig")]
        public SoftwareConfig? SoftwareConfig { get; set; }

        /// <summary>
        /// Базовый адрес для загрузки плагинов
        /// </summary>
        [JsonProperty("pluginBaseUrl")]
        public string? PluginBaseUrl { get; set; }

        /// <summary>
        /// Интервал автоматического удаления логов (в часах)
        /// </summary>
        [JsonProperty("logCleanupIntervalHours")]
        public int LogCleanupIntervalHours { get; set; }

        /// <summary>
        /// Находится в пулле/на эксплуатации (не на тестовом контуре).
        /// </summary>
        [JsonProperty("isWrf")]
        public bool IsWrf { get; set; }

        /// <summary>
        /// Секрет системы ЕД: ключ добавления в security hub.
        /// Хранится отдельно от конфигурации, которая периодически перечитывается с сервера.
        /// </summary>
        [JsonProperty("serviceSystemHubSecret")]
        public string? ServiceSystemHubSecret { get; set; }

        /// <summary>
        /// Токен аутентификации системы ЕД, полученный до установки сервиса (плагинов).
        /// Хранится отдельно от конфигурации, которая периодически перечитывается с сервера.
        /// </summary>
        [JsonProperty("serviceSystemAuthToken")]
        public string? ServiceSystemAuthToken { get; set; }

        /// <summary>
        /// Исходная строка аргументов последнего запуска.
        /// </summary>
        [JsonProperty("lastStartupArgsRaw")]
        public string? LastStartupArgsRaw { get; set; }

        /// <summary>
        /// Признак установки УТМ при последнем запуске.
        /// </summary>
        [JsonProperty("lastStartupInstallUtm")]
        public bool LastStartupInstallUtm { get; set; }

        /// <summary>
        /// Признак установки сервиса при последнем запуске.
        /// </summary>
        [JsonProperty("lastStartupInstallService")]
        public bool LastStartupInstallService { get; set; }

        /// <summary>
        /// Настройки отправки записей юр. лиц.
        /// </summary>
        [JsonProperty("legalEntitiesConfig")]
        public LegalEntitiesConfig? LegalEntitiesConfig { get; set; }
    }
}
