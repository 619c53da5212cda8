/*
 * Resolves a logbook attachment to a local file path, asynchronously.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineLogbookAttachmentRepository
    {
        Task<string> GetAttachmentFilePath(Attachment attachment);
    }
}
