using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ServiceApp.Core.Converters.Json;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>An entry in a machine's logbook.</summary>
    public class Logbook
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        [JsonConverter(typeof(LogbookEventTypeEnumConverter))]
        public LogbookEventType EventType { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>Who wrote the entry, also the contact for it.</summary>
        [JsonProperty("contact")]
        public CallBackContact ReportingUserContact { get; set; }

        [JsonIgnore]
        public string Author => ReportingUserContact?.FullName;

        public IList<LogbookAttachment> Attachments { get; set; }
    }

    /// <summary>A file attached to a logbook entry.</summary>
    public class LogbookAttachment : Attachment
    {
    }
}
