/*
 * Declares fetching service module details and downloading the firmware file those details
 * describe, returning whether the download succeeded.
 */
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface ISMFirmwareDownloader
    {
        Task<ServiceModuleDetails> GetServiceModuleStatusAsync();

        Task<bool> DownloadSMFirmwareFileAsync(ServiceModuleDetails serverSMDetails);
    }
}
