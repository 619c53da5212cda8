using LiteDB;
using Newtonsoft.Json;
using Service.Sdk.Interface;
using System;

namespace ServiceApp.Models
{
    /// <summary>
    /// Модель для хранения доп. метрик апп
    /// </summary>
    public partial class AppMetrics : IEntity
    {
        /// <summary>
        /// Конфигурационная модель
        /// </summary>
        public AppMetrics() : this(new ObjectId("000000000000000000000011"))
        {

        }

        /// <summary>
        /// ID модели в БД. Для метрик указываем статичный Id = 000000000000000000000011
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }

        /// <summary>
        /// ID приложения
        /// </summary>
        [JsonProperty("applicationId")]
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Количество ОЗУ
        /// </summary>
        [JsonProperty("totalRam")]
        public int TotalRam { get; set; }

        /// <summary>
        /// Название процессора
        /// </summary>
        [JsonProperty("cpuName")]
        public string? CpuName { get; set; }

        /// <summary>
        /// Версия ОС
        /// </summary>
        [JsonProperty("osVersionInfo")]
        public string? OsVersionInfo { get; set; }
    }
}
