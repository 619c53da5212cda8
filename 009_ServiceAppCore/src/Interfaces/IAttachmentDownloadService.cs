/*
 * Downloads the attachment of an action log entry to a file path, returning a string.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IAttachmentDownloadService
    {
        Task<string> DownloadAttachment(ActionLogEntry actionLogEntry, string filePath);
    }
}
