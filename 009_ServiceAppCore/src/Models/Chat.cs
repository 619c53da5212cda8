/*
 * Builds one chat view from a set of action log entries: the first plain chat message and every
 * plain chat attachment.
 */
using ServiceApp.Core.Models.Enums;
using System.Collections.Generic;
using System.Linq;

namespace ServiceApp.Core.Models
{
    public class Chat
    {
        public Chat(IList<ActionLogEntry> entries)
        {
            // Null when no ChatMessage entry exists; the handled variants are not picked up here
            // or in Attachments.
            Message = entries.FirstOrDefault(e => e.Type == ActionLogEntryType.ChatMessage);
            Attachments = entries.Where(e => e.Type == ActionLogEntryType.ChatAttachment).ToList();
        }

        public ActionLogEntry Message { get; }

        public IList<ActionLogEntry> Attachments { get; }

        public bool HasAttachments => Attachments.Count > 0;
    }
}
