/*
 * Declares model data download by model number, with an overload that also takes a model hash.
 */
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface IModelDownloader
    {
        Task<DownloadFileRecord> ModelDataDownloadAsync(string modelNo);
        Task<DownloadFileRecord> ModelDataDownloadAsync(string modelNo, string modelHash);
    }
}
