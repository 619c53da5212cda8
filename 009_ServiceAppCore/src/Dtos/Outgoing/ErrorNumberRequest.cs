/*
 * One error entry, sent inside the add-error-numbers and service-call requests: number, source,
 * optional time, component and parameters, all set together through the constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class ErrorNumberRequest
    {
        [JsonProperty("errorNumber")]
        public string ErrorNumber { get; set; }
        
        /// <summary>
        /// Written as the enum name via StringEnumConverter, but left out entirely when it equals
        /// the enum's default value, the member with underlying value 0.
        /// </summary>
        [JsonProperty("errorSource", DefaultValueHandling=DefaultValueHandling.Ignore)]
        [JsonConverter(typeof (StringEnumConverter))]
        public ErrorSource ErrorSource { get; set; }

        /// <summary>
        /// A null time, component or parameter collection is omitted from the JSON instead of being
        /// sent as null.
        /// </summary>
        [JsonProperty("time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Time { get; set; }

        [JsonProperty("component", NullValueHandling = NullValueHandling.Ignore)]
        public string Component { get; set; }

        [JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<string> Parameters { get; set; }

        public ErrorNumberRequest(string errorNumber, ErrorSource errorSource, DateTime? time, string component, ICollection<string> parameters)
        {
            ErrorNumber = errorNumber;
            ErrorSource = errorSource;
            Time = time;
            Component = component;
            Parameters = parameters;
        }
    }
}
