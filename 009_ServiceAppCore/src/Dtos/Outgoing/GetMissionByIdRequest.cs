/*
 * Outgoing request fetching one mission, identified by its missionNumber string.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetMissionByIdRequest : BaseRequest
    {
        [JsonProperty("missionNumber")]
        public string MissionNumber { get; set; }
    }
}
