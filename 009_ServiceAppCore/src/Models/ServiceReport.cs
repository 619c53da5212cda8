/*
 * Describes a downloadable service report file, from which it derives a display title and an
 * upper-case file extension.
 */
using ServiceApp.Core.Resources;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ServiceApp.Core.Models
{
    public class ServiceReport
    {
        public ServiceReport()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("mission")]
        public Mission Mission { get; set; }

        /// <summary>
        /// With a mission, the type codes RW, WA and RP select their own titles; any other code, or
        /// no mission at all, gives the generic report title.
        /// </summary>
        [JsonIgnore]
        public string Title => HasMission ?
            Mission.Type switch
            {
                "RW" => AppResources.txt_rw_assignments_document,
                "WA" => AppResources.txt_wa_assignments_document,
                "RP" => AppResources.txt_rp_assignments_document,
                _ => AppResources.txt_title_service_report
            } : AppResources.txt_title_service_report;

        [JsonIgnore]
        public bool HasMission => Mission != null;

        /// <summary>
        /// Takes the text after the last dot in upper case, e.g. report.pdf gives PDF; a name
        /// without a dot returns the whole name in upper case.
        /// </summary>
        [JsonIgnore]
        public string Extension => FileName.Split('.').LastOrDefault()?.ToUpper() ?? string.Empty;
    }
}
