/*
 * Incoming flag: whether the service app is available for the country.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class IsAvailableForCountryDto
    {
        [JsonProperty("isServiceAppAvailable")]
        public bool IsServiceAppAvailable { get; set; }
    }
}
