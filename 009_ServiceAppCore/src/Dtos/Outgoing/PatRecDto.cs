/*
 * Outgoing request sending several material numbers under the matNos key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class PatRecDto : BaseRequest
    {
        [JsonProperty("matNos")]
        public IEnumerable<string> MatNos { get; set; }
    }
}
