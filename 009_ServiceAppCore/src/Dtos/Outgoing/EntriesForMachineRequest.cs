/*
 * Outgoing request asking for entries tied to one equipment number.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class EntriesForMachineRequest : BaseRequest
    {
        [JsonProperty("equipmentNumber")]
        public string EquipmentNumber { get; set; }
    }
}
