/*
 * Uploads a file to a logbook entry by id, and downloads an attachment to a path, returning a
 * string.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineLogbookAttachmentService
    {
        Task UploadAttachment(int logbookId, string filePath);
        Task<string> DownloadAttachment(Attachment attachment, string filePath);
    }
}
