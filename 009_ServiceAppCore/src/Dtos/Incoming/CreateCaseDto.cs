/*
 * Incoming JSON for a created case: the SIS case id, a nullable SIS error code, whether it is
 * outside service hours, a hotline number and the service hours.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class CreateCaseDto
    {
        [JsonProperty("sisCaseId")]
        public string SisCaseId { get; set; }

        [JsonProperty("sisErrorCode")]
        public SisErrorCode? SisErrorCode { get; set; }

        [JsonProperty("isOutsideOfServiceHours")]
        public bool IsOutsideOfServiceHours { get; set; }

        [JsonProperty("technicalServiceHotline")]
        public string TechnicalServiceHotline { get; set; }

        [JsonProperty("serviceHours")]
        public ServiceHoursDto ServiceHours { get; set; }
    }
}
