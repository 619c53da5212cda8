/*
 * Outgoing request sending category names, serialized under categoryNames, with the token.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class PatRecCategoriesDto : BaseRequest
    {
        [JsonProperty("categoryNames")]
        public IEnumerable<string> CategoryNames { get; set; }
    }
}
