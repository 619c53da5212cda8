/*
 * Outgoing request creating a service call. The optional parts are left out of the JSON when null:
 * equipment number, software details, application option ids, purchase order number, extra text
 * lines and error entries. Notification type, description, creator tag and contact are written
 * even when unset or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class CreateServiceCallRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("equipmentNo", NullValueHandling = NullValueHandling.Ignore)]
        public string EquipmentNo { get; set; }

        [JsonProperty("software", NullValueHandling = NullValueHandling.Ignore)]
        public SoftwareDto Software { get; set; }
        
        /// <summary>
        /// The property name differs from its JSON key, applicationTopicOptions.
        /// </summary>
        [JsonProperty("applicationTopicOptions", NullValueHandling = NullValueHandling.Ignore)]
        public int[] ApplicationOptions { get; set; }
        
        [JsonProperty("purchaseOrderNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string PurchaseOrderNumber { get; set; }
        
        /// <summary>
        /// A plain int, so it is always written; an unset value goes out as 0.
        /// </summary>
        [JsonProperty("notificationType")]
        public int NotificationType { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("createdWith")]
        public string CreatedWith { get; set; }
        
        [JsonProperty("callBackContact")]
        public CallBackContact CallBackContact { get; set; }
        
        [JsonProperty("additionalText", NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> AdditionalText { get; set; }

        [JsonProperty("hmiErrorsWithInfo", NullValueHandling = NullValueHandling.Ignore)]
        public IList<ErrorNumberRequest> HmiErrorsWithInfo { get; set; }

        /// <summary>
        /// Defaults CreatedWith to "ServiceApp"; the public setter lets a caller replace it before
        /// sending.
        /// </summary>
        public CreateServiceCallRequest()
        {
            CreatedWith = "ServiceApp";
        }
    }
}
