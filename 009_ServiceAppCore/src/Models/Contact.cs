/*
 * JSON model of a contact person's name, phone numbers and mail address, each bound to an explicit
 * JSON key.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Models
{
    public class Contact
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("mobilePhoneNumber")]
        public string MobilePhoneNumber { get; set; }

        [JsonProperty("mailAddress")]
        public string MailAddress { get; set; }
    }
}
