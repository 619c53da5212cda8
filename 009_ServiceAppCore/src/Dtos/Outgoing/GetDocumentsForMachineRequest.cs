/*
 * Outgoing request listing documents for a machine, sent as machineNumber.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetDocumentsForMachineRequest : BaseRequest
    {
        [JsonProperty("machineNumber")]
        public string MachineNumber { get; set; }
    }
}
