/*
 * Outgoing request registering a device token for push messages; the service type is written as
 * its enum name, not as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class RegisterDeviceRequest : BaseRequest
    {
        [JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }

        [JsonProperty("serviceType")]
        [JsonConverter(typeof (StringEnumConverter))]
        public PushMessageServiceType ServiceType { get; set; }
    }
}
