/*
 * Declares checking a region for updates, fetching its model list, and storing a region's hash and
 * status, where the hash defaults to "0" and the status to false.
 */
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface IRegionDownloader
    {
        Task<ServerRegionRecord> CheckForUpdatesAsync(string region);
        Task<ServerModelRecord> GetRegionModelsAsync(string region);
        Task InsertOrUpdateRegionHashAsync(string resgionShortName, string region, string hash = "0", bool status = false);
    }
}
