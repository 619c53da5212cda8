/*
 * Outgoing request setting the service app flag to true or false.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class SetServiceAppFlagRequest : BaseRequest
    {
        [JsonProperty("serviceAppFlag")]
        public bool ServiceAppFlag { get; set; }
    }
}
