/*
 * Deserializes a scan payload keyed by short uppercase codes. The keys map to the version, the
 * equipment number, the type and the board versions. Four last-message collections hold message
 * texts, times, components and parameters. LMP is nested: a collection of string collections.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class ScanResultDto
    {
        [JsonProperty("VER")]
        public string Version { get; set; }

        [JsonProperty("EN")]
        public string EquipmentNumber { get; set; }

        [JsonProperty("TYPE")]
        public string Type { get; set; }

        [JsonProperty("LM")]
        public ICollection<string> LastMessages { get; set; }

        [JsonProperty("LMT")]
        public ICollection<DateTime> LastMessagesTime { get; set; }

        [JsonProperty("LMC")]
        public ICollection<string> LastMessagesComponents { get; set; }

        [JsonProperty("LMP")]
        public ICollection<ICollection<string>> LastMessagesParameters { get; set; }

        [JsonProperty("BV")]
        public ICollection<string> BoardVersions { get; set; }
    }
}
