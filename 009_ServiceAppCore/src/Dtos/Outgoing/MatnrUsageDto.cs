/*
 * Outgoing request sending a set of material numbers together with one equipment number, for a
 * usage lookup.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class MatnrUsageDto : BaseRequest
    {
        [JsonProperty("materialNumbers")]
        public IEnumerable<string> MaterialNumbers { get; set; }

        [JsonProperty("equipmentNumber")]
        public string EquipmentNumber { get; set; }


    }
}
