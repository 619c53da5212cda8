/*
 * Extends IFileSystem with temporary and per-id logbook attachment paths.
 */
namespace ServiceApp.Core.Interfaces
{
    public interface IMachineLogbookFileSystem : IFileSystem
    {
        string TemporaryAttachmentsPath();
        string GetLogbookAttachmentPath(string id);
    }
}
