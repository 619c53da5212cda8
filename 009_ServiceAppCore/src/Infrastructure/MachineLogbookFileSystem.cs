using System.IO;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Infrastructure
{
    /// <summary>
    /// Logbook attachments in the cache: Temporary/{slot} for those being added to a new entry,
    /// {attachmentId} for those downloaded.
    /// </summary>
    public class MachineLogbookFileSystem : FileSystem, IMachineLogbookFileSystem
    {
        private string AttachmentsPath => Path.Combine(GetCachePath(), "LogbookAttachments");

        public string TemporaryAttachmentsPath() => Path.Combine(AttachmentsPath, "Temporary");

        public string GetLogbookAttachmentPath(string id) => Path.Combine(AttachmentsPath, id);
    }
}
