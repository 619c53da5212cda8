/*
 * Incoming spare-part order data: an order header with id, an optional SAP order number, a date,
 * an offer flag and a sequence of positions. Each position has a material number, a quantity, a
 * tracking link and German and English descriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class SparePartInfoPositionDto
    {
        [JsonProperty("descriptionGerman")]
        public string DescriptionGerman { get; set; }

        [JsonProperty("descriptionEnglish")]
        public string DescriptionEnglish { get; set; }

        [JsonProperty("materialNumber")]
        public string MaterialNumber { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("trackingLink")]
        public string TrackingLink { get; set; }

        /// <summary>
        /// Chosen on each read from the current UI culture: "de" gives the German text, and any
        /// other language gives the English one; JSON ignores it.
        /// </summary>
        [JsonIgnore]
        public string Description =>
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de"
                        ? DescriptionGerman
                        : DescriptionEnglish;
    }

    public class SparePartInfoResponseDto
    {
        [JsonProperty("orderId")]
        public int OrderId { get; set; }
        
        /// <summary>
        /// The Ignore setting only affects writing: a null number is left out when serialized.
        /// </summary>
        [JsonProperty("sapOrderNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int? SapOrderNumber { get; set; }

        [JsonProperty("orderDate")]
        public DateTime OrderDate { get; set; }

        [JsonProperty("positions")]
        public IEnumerable<SparePartInfoPositionDto> Positions { get; set; }

        [JsonProperty("isOffer")]
        public bool IsOffer { get; set; }
    }
}
