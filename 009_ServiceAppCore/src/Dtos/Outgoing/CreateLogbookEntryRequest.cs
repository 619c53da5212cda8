/*
 * Outgoing request creating a logbook entry for an equipment number, with a title, a description,
 * an event type and a contact.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Converters.Json;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class CreateLogbookEntryRequest : BaseRequest
    {
        [JsonProperty("equipmentNumber")]
        public string EquipmentNumber { get; set; }
        
        [JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Written through LogbookEventTypeEnumConverter instead of Newtonsoft's default numeric
        /// enum output.
        /// </summary>
        [JsonProperty("eventType")]
        [JsonConverter(typeof(LogbookEventTypeEnumConverter))]
        public LogbookEventType EventType { get; set; }
        
        /// <summary>
        /// Serialized under the key contact, while the call-back request uses callBackContact.
        /// </summary>
        [JsonProperty("contact")]
        public CallBackContact CallBackContact { get; set; }
    }
}
