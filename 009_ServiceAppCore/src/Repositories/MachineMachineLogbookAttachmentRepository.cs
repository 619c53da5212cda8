/*
 * Returns a local file path for a logbook attachment, keyed by the attachment id. A file already
 * in that attachment's folder is returned without a download; otherwise the folder is passed to
 * GuardPath and the attachment is downloaded into it.
 */
using System.IO;
using System.Threading.Tasks;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    /// <summary>
    /// A logbook attachment is downloaded once into its own cache folder and then read from there.
    /// </summary>
    public class MachineMachineLogbookAttachmentRepository : IMachineLogbookAttachmentRepository
    {
        private readonly IMachineLogbookFileSystem fileSystem;
        private readonly IMachineLogbookAttachmentService attachmentService;

        public MachineMachineLogbookAttachmentRepository(IMachineLogbookFileSystem fileSystem, IMachineLogbookAttachmentService attachmentService)
        {
            this.fileSystem = fileSystem;
            this.attachmentService = attachmentService;
        }

        public async Task<string> GetAttachmentFilePath(Attachment attachment)
        {
            var directory = fileSystem.GetLogbookAttachmentPath(attachment.Id.ToString());
            var files = fileSystem.GetFiles(directory);
            // Any file in the folder counts, whatever its name, and the first one listed is
            // returned.
            if (files.Length > 0)
            {
                return files[0];
            }

            fileSystem.GuardPath(directory);
            // GetFileName drops any directory part of the stored name, e.g. "docs/report.pdf"
            // becomes "report.pdf"; without a name, the id is used.
            return await attachmentService.DownloadAttachment(attachment, Path.Combine(directory, Path.GetFileName(attachment.FileName ?? attachment.Id.ToString())));
        }
    }
}
