/*
 * Internal request for error types; the country is set only through the constructor and is omitted
 * when null.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    internal class GetErrorTypesRequest : BaseRequest
    {
        [JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
        public string Country { get; }

        public GetErrorTypesRequest(string country)
        {
            Country = country;
        }
    }
}
