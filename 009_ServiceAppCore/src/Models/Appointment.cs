/*
 * Maps a scheduled assignment from JSON, with an explicit key for each property, and derives
 * display strings from it. MonthKey, DayTitle and DateTitle format Start, the last two using the
 * current culture, and TypeText turns the three known assignment codes into localized text.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Resources;
using System;

namespace ServiceApp.Core.Models
{
    public class Appointment
    {
        [JsonProperty("missionNumber")]
        public string MissionNumber { get; set; }

        [JsonProperty("assignmentType")]
        public string Type { get; set; }
        
        [JsonProperty("equipmentNumber")]
        public string EquipmentNumber { get; set; }
        
        [JsonProperty("equipmentType")]
        public string EquipmentType { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }
        
        [JsonProperty("start")]
        public DateTime Start { get; set; }

        [JsonProperty("end")]
        public DateTime End { get; set; }

        /// <summary>
        /// Six digits, four for the year followed by the zero-padded month, so appointments in the
        /// same month share a key and keys sort in time order.
        /// </summary>
        [JsonIgnore]
        public string MonthKey => Start.ToString("yyyyMM");

        /// <summary>
        /// Abbreviated weekday name in the current culture; DateTitle below gives the two-digit day
        /// of the month.
        /// </summary>
        [JsonIgnore]
        public string DayTitle => Start.ToString("ddd");

        [JsonIgnore]
        public string DateTitle => Start.ToString("dd");

        [JsonIgnore]
        public string Description => $"{EquipmentType} - {EquipmentNumber}";

        [JsonIgnore]
        public string TypeText
        {
            get
            {
                // "RW", "WA" and "RP" map to localized labels; any other code, or null, is
                // returned as it stands.
                switch (Type)
                {
                    case "RW":
                        return AppResources.txt_rw_assignments;
                    case "WA":
                        return AppResources.txt_wa_assignments;
                    case "RP":
                        return AppResources.txt_rp_assignments;
                    default:
                        return Type;
                }
            }
        }
    }
}
