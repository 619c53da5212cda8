using Newtonsoft.Json;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Dtos.Incoming
{
    /// <summary>
    /// The user's country and its MyValdanoType setting.
    /// </summary>
    public class UserCountryConfigurationDto
    {
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("myValdanoType")]
        public MyValdanoType MyValdanoType { get; set; }
    }
}
