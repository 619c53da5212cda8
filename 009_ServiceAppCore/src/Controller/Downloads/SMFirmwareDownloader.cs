/*
 * Checks the server for service-module firmware and downloads it when it differs from the stored
 * copy. GetServiceModuleStatusAsync fetches the file details, compares name and hash with the
 * first stored firmware row, and sets Status plus the existing file's path and name.
 * DownloadSMFirmwareFileAsync expects that same details object, because it uses those fields to
 * delete the old file, save the new one and then insert or update the database row.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace ServiceApp.Core.Controller.Downloads
{
    public class SMFirmwareDownloader : DownloadBase, ISMFirmwareDownloader
    {

        public async Task<ServiceModuleDetails> GetServiceModuleStatusAsync()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("SMFirmwareDownloader : GetServiceModuleStatusAsync Get Service module firmware file details.");
            ServiceModuleDetails serviceModuleDetailsRec = new ServiceModuleDetails();
            var result = await DownloadStreamAsync(Constants.GetServiceModuleDetailsUrl);
            AppFactory.Resolve<ILoggerService>().LogInfo("SMFirmwareDownloader : GetServiceModuleStatusAsync - SMDetail Download Status : " + result.Status);
            if (result.Status == DownloadResultStatus.Success)
            {
                var stringContent = DiagUtil.ConvertStream2String(result.FileStream);
                if (string.IsNullOrWhiteSpace(stringContent))
                {
                    return serviceModuleDetailsRec;
                }
                if (stringContent.ToUpperInvariant().Contains(ResponseErrorCodeString))
                {
                    AppFactory.Resolve<ILoggerService>().LogError("SMFirmwareDownloader : GetServiceModuleStatusAsync - Error Code Received from server. ServerData - " + stringContent, null);
                    // The server error record becomes the status, and nothing is compared with the
                    // database.
                    serviceModuleDetailsRec.Status = PopulateErrorCode(stringContent);
                    return serviceModuleDetailsRec;
                }
                serviceModuleDetailsRec = JsonConvert.DeserializeObject<ServiceModuleDetails>(stringContent);

                var serDetails = await GetServiceModuleDBDetails();
                // No stored firmware means the whole file should be inserted.
                if (serDetails.Count <= 0)
                {
                    serviceModuleDetailsRec.Status = ServerModelStatus.Insert;
                    return serviceModuleDetailsRec;
                }
                // The stored row's path and name are recorded so the download step can remove the
                // old file.
                serviceModuleDetailsRec.Status = CompareResult(serDetails[0], serviceModuleDetailsRec);
                serviceModuleDetailsRec.ExistingFilePath = serDetails[0].LocalPath;
                serviceModuleDetailsRec.ExistingFileName = serDetails[0].FileName;
            }
            AppFactory.Resolve<ILoggerService>().LogInfo("SM Firmware Download Status : " + serviceModuleDetailsRec.Status);
            return serviceModuleDetailsRec;
        }

        /// <summary>
        /// Returns true only when the file was written and the database step finished; a failed
        /// write, or any exception (which is logged), gives false.
        /// </summary>
        public async Task<bool> DownloadSMFirmwareFileAsync(ServiceModuleDetails serverSMDetails)
        {
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("SMFirmwareDownloader::InsertAndDownloadModelFiles(), Entering into Insert and Download Model Files Method");
                // The previous file is deleted before the new download starts.
                if (!string.IsNullOrEmpty(serverSMDetails.ExistingFilePath))
                {
                    AppFactory.Resolve<IPlatformService>().DeleteFile(serverSMDetails.ExistingFilePath, serverSMDetails.ExistingFileName, Constants.ServiceModuleFileType);
                }
                // A blank server name falls back to DefaultSMFirmwareFileName.
                serverSMDetails.FileName = string.IsNullOrWhiteSpace(serverSMDetails.FileName) ? Constants.DefaultSMFirmwareFileName : serverSMDetails.FileName;
                var result = await DownloadServiceModuleStreamAsync(Constants.GetServiceModuleFileUrl, Constants.ServiceModuleFileFolder, serverSMDetails.FileName, Constants.ServiceModuleFileType, true);
                AppFactory.Resolve<ILoggerService>().LogInfo("SMFirmwareDownloader : DownloadSMFirmwareFileAsync - SM Firmware File Download Status : " + result.Status);
                if (result.FileWriteStatus)
                {
                    var frimRec = PopulateSMData(serverSMDetails, result.FilePath);
                    // Only the Insert status adds a new row; every other status updates the
                    // existing one.
                    if (serverSMDetails.Status == ServerModelStatus.Insert)
                    {
                        await AppFactory.GetDb().InsertFrimwareUpdateDetailsAsync(frimRec);
                    }
                    else
                    {
                        // The update is keyed by the stored row's id.
                        frimRec.ServFrimWalletId = (await GetServiceModuleDBDetails())[0].ServFrimWalletId;
                        await AppFactory.GetDb().UpdateFirmwareFileData(frimRec);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SMFirmwareDownloader:: Error in InsertAndDownloadModelFiles()", e);
            }
            return false;
        }

        /// <summary>
        /// Database errors are logged and turned into an empty list, which
        /// GetServiceModuleStatusAsync treats as no stored firmware, giving Insert.
        /// </summary>
        private async Task<List<ServiceFirmupdateWallet>> GetServiceModuleDBDetails()
        {
            try
            {
                return await AppFactory.GetDb().GetFirmwareFileDetails();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SMFirmwareDownloader::GetServiceModuleDetails(), " + ex, null);
            }
            return new List<ServiceFirmupdateWallet>();
        }

        /// <summary>
        /// Sub-code 1 maps to UnAuthorised; every other code, and a null deserialisation, gives
        /// Error.
        /// </summary>
        private ServerModelStatus PopulateErrorCode(string serverStringContent)
        {
            var errReturn = ServerModelStatus.Error;
            var serverResponse = JsonConvert.DeserializeObject<ServerErrorCodeRecord>(serverStringContent);
            if (serverResponse != null)
            {
                switch (serverResponse.subCode)
                {
                    case 1:
                        errReturn = ServerModelStatus.UnAuthorised;
                        break;
                    default:
                        errReturn = ServerModelStatus.Error;
                        break;
                }
            }
            return errReturn;
        }

        private ServerModelStatus CompareResult(ServiceFirmupdateWallet clientData, ServiceModuleDetails serverData)
        {
            
            // Compares the stored name and hash with the server's, using the shared DownloadBase
            // comparison.
            return FileNameHashComparison(clientData.FileName, clientData.FileHash, serverData.FileName, serverData.FileHash);
        }

        /// <summary>
        /// Builds the stored row from the server details. It takes the current user's AppLoginId
        /// from AppState, the local time and the path the file was written to, and stores the
        /// server's FileCrc as CRCHex.
        /// </summary>
        private ServiceFirmupdateWallet PopulateSMData(ServiceModuleDetails ServiceDetails, string localPath)
        {
            return new ServiceFirmupdateWallet()
            {
                AppLoginId = AppState.AppLoginId,
                ServFrimDownloadDate = DateTime.Now,
                FileName = ServiceDetails.FileName,
                FileHash = ServiceDetails.FileHash,
                Version = ServiceDetails.Version,
                CRCHex = ServiceDetails.FileCrc,
                LocalPath = localPath,
                Status = true
            };
        }

    }
}
