/*
 * Declares downloading one model file, described by a server record, into a DownloadFileRecord,
 * and deleting a model's files by type.
 */
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface IFileDownloader
    {
        Task<DownloadFileRecord> DownloadFileAsync(int modelImportId, string modelNo, ModelFileRecord serverModelFileRec);
        Task DeleteModelFileAsync(int modelImportId, string fileType);
    }
}
