/*
 * Outgoing request listing documents for a mission, sent as missionNumber.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetDocumentsForMissionRequest : BaseRequest
    {
        [JsonProperty("missionNumber")]
        public string MissionNumber { get; set; }
    }
}
