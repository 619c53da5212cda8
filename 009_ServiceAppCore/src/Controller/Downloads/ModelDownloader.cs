/*
 * Imports a model's structure from the server and keeps its local model record and files in step
 * with it. The server JSON lists the model's files. An error reply is recognised by the GLOBALCODE
 * marker and mapped to a status instead of being deserialized. Models not yet stored are inserted
 * first and then have their files downloaded; stored models are refreshed only when the server
 * hash differs. The model row is marked imported, and the server hash is saved, only after every
 * file has downloaded successfully. File types that the server no longer lists are then removed
 * for the model.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System.Threading.Tasks;

namespace ServiceApp.Core.Controller.Downloads
{
    internal class ModelDownloader : DownloadBase, IModelDownloader
    {
        /// <summary>
        /// Always fetches the model structure and lets the local lookup, by the server's model
        /// number and the current region, decide between insert and update. A blank modelNo returns
        /// a fresh record with no request made.
        /// </summary>
        public async Task<DownloadFileRecord> ModelDataDownloadAsync(string modelNo)
        {
            DownloadFileRecord downloadfileRec = new DownloadFileRecord();
            if (!string.IsNullOrWhiteSpace(modelNo))
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("ModelDownloader - ModelDataDownloadAsync() -  Model to be downloaded : " + modelNo);

                // String replacement with country code
                var getControllerInfoInfo = Constants.GetModelStructureUrl.Replace(Constants.RegionCodeString, AppState.Region);

                var ret = await DownloadStreamAsync(getControllerInfoInfo + modelNo);
                if (ret.Status == DownloadResultStatus.Success)
                {
                    // An empty body ends the call with the fresh record, whose Status was never
                    // set to a result.
                    var downloadedModelData = DiagUtil.ConvertStream2String(ret.FileStream);
                    if (string.IsNullOrWhiteSpace(downloadedModelData))
                    {
                        return downloadfileRec;
                    }

                    // Error replies are JSON of another shape. They are mapped to a status by
                    // PopulateGlobalErrorCode, and model deserialization is skipped.
                    if (downloadedModelData.ToUpperInvariant().Contains(this.ResponseErrorCodeString))
                    {
                        downloadfileRec.Status = PopulateGlobalErrorCode(downloadedModelData);
                        return downloadfileRec;
                    }

                    ServerModelFileRecord serModelRec = DeserializeModelData(downloadedModelData);

                    // The lookup uses the model number from the server's JSON, not the modelNo
                    // argument.
                    var dbModelList = await AppFactory.GetDb().GetParticularModelDataAsync(serModelRec.modelNumber, AppState.RegionId);

                    if (dbModelList != null)
                    {
                        if (dbModelList.Count <= 0)
                        {
                            downloadfileRec = await InsertAndDownloadModelFilesAsync(serModelRec);
                        }
                        else
                        {
                            downloadfileRec = await DownloadFilesAndUpdateModelAsync(dbModelList[0], serModelRec);
                        }
                    }
                }
                else if(ret.Status == DownloadResultStatus.UnAuthorised)
                {
                    downloadfileRec.Status = DownloadResultStatus.UnAuthorised;
                }
            }
            return downloadfileRec;
        }

        /// <summary>
        /// Variant for when the caller already knows the server hash. A stored model with the same
        /// number and hash returns AlreadyExists without any request, and the structure is
        /// downloaded only for a new or changed model. Both arguments must be non-blank.
        /// </summary>
        public async Task<DownloadFileRecord> ModelDataDownloadAsync(string modelNo, string modelHash)
        {
            DownloadFileRecord downloadfileRec = new DownloadFileRecord();
            if (!string.IsNullOrWhiteSpace(modelNo) && !string.IsNullOrWhiteSpace(modelHash))
            {
                var dbModelList = await AppFactory.GetDb().GetParticularModelDataAsync(modelNo, AppState.RegionId);
                if (dbModelList != null)
                {
                    if (dbModelList.Count <= 0)
                    {
                        var ret = await DownloadStreamAsync(Constants.GetModelStructureUrl.Replace(Constants.RegionCodeString, AppState.Region) + modelNo);
                        if (ret.Status == DownloadResultStatus.Success)
                        {
                            var downloadedModelData = DiagUtil.ConvertStream2String(ret.FileStream);

                            if (string.IsNullOrWhiteSpace(downloadedModelData))
                            {
                                return downloadfileRec;
                            }

                            if (downloadedModelData.ToUpperInvariant().Contains(this.ResponseErrorCodeString))
                            {
                                downloadfileRec.Status = PopulateGlobalErrorCode(downloadedModelData);
                                return downloadfileRec;
                            }

                            ServerModelFileRecord serModelRec = DeserializeModelData(downloadedModelData);

                            downloadfileRec = await InsertAndDownloadModelFilesAsync(serModelRec);
                        }
                    }
                    else
                    {
                        // Compares the stored number and hash with the caller's values. Only a
                        // matching hash avoids the download.
                        if (FileNameHashComparison(dbModelList[0].ModelNo, dbModelList[0].Hash, modelNo, modelHash) == ServerModelStatus.Nochange)
                        {
                            downloadfileRec.Status = DownloadResultStatus.AlreadyExists;
                            return downloadfileRec;
                        }

                        var ret = await DownloadStreamAsync(Constants.GetModelStructureUrl.Replace(Constants.RegionCodeString, AppState.Region) + modelNo);
                        if (ret.Status == DownloadResultStatus.Success)
                        {
                            var downloadedModelData = DiagUtil.ConvertStream2String(ret.FileStream);
                            if (string.IsNullOrWhiteSpace(downloadedModelData))
                            {
                                return downloadfileRec;
                            }

                            if (downloadedModelData.ToUpperInvariant().Contains(this.ResponseErrorCodeString))
                            {
                                downloadfileRec.Status = PopulateGlobalErrorCode(downloadedModelData);
                                return downloadfileRec;
                            }

                            ServerModelFileRecord serModelRec = DeserializeModelData(downloadedModelData);
                            downloadfileRec = await DownloadFilesAndUpdateModelAsync(dbModelList[0], serModelRec);
                        }
                    }
                }
            }
            return downloadfileRec;
        }

        private async Task<DownloadFileRecord> InsertAndDownloadModelFilesAsync(ServerModelFileRecord serModelRec)
        {
            // The row is first stored with ImportStatus false and Hash "0" (the
            // PopulateModelImport defaults). If any file fails, it stays that way, so a later hash
            // comparison does not report Nochange unless the server hash is itself "0".
            var modelImport = await InsertModelDataAsync(serModelRec);
            var result = await DownloadFiles(serModelRec.modelFiles, modelImport.ModelImportId, modelImport.ModelNo);
            if (result.Status == DownloadResultStatus.Success)
            {
                modelImport.ImportStatus = true;
                modelImport.Hash = serModelRec.modelHash;
                modelImport.Description = serModelRec.modelDescription;
                await AppFactory.GetDb().UpdateModelAndInsertModelRegionMapData(modelImport);
            }
            return result;
        }

        private async Task<DownloadFileRecord> DownloadFilesAndUpdateModelAsync(ModelImport modelImport, ServerModelFileRecord serModelRec)
        {
            // The stored number and hash are compared with the server's. Equal values return
            // AlreadyExists without touching any file.
            var hashCompareResult = FileNameHashComparison(modelImport.ModelNo, modelImport.Hash, serModelRec.modelNumber, serModelRec.modelHash);
            DownloadFileRecord result = new DownloadFileRecord();

            if (hashCompareResult == ServerModelStatus.Nochange)
            {
                result.Status = DownloadResultStatus.AlreadyExists;
                return result;
            }
            
            result = await DownloadFiles(serModelRec.modelFiles, modelImport.ModelImportId, modelImport.ModelNo);
            if (result.Status == DownloadResultStatus.Success)
            {
                modelImport.ImportStatus = true;
                modelImport.Hash = serModelRec.modelHash;
                modelImport.Description = serModelRec.modelDescription;
                await AppFactory.GetDb().UpdateModelAndInsertModelRegionMapData(modelImport);
                // Success is reported as Updated, so callers can tell a refresh from a first
                // import.
                result.Status = DownloadResultStatus.Updated;
            }
            return result;
        }

        private async Task<ModelImport> InsertModelDataAsync(ServerModelFileRecord serModelRec)
        {
            var modelImportRec = PopulateModelImport(serModelRec.modelNumber, serModelRec.modelDescription);
            await AppFactory.GetDb().InsertModelImportDataAsync(modelImportRec);

            // The inserted row is read back by model number to obtain its database id. If nothing
            // is found, ModelImportId keeps its default value.
            var importedModel = await AppFactory.GetDb().GetParticularModelDataAsync(modelImportRec.ModelNo);
            if (importedModel.Count > 0)
            {
                modelImportRec.ModelImportId = importedModel[0].ModelImportId;
            }

            return modelImportRec;
        }

        /// <summary>
        /// Downloads each listed file in order and returns the first result that is not Success,
        /// leaving the remaining files unprocessed. Otherwise it returns the last file's result.
        /// </summary>
        private async Task<DownloadFileRecord> DownloadFiles(ModelFileRecord[] modelFiles, int modelImportId, string modelNumber)
        {
            var result = new DownloadFileRecord();

            IFileDownloader _fileDownloadInstance = new FileDownloader();

            // These flags record which of the three known types appeared in the server list. Any
            // type not seen is later deleted for the model.
            bool isTSRefresh = false;
            bool isSFRefresh = false;
            bool isFWRefresh = false;
            foreach (var file in modelFiles)
            {
                switch (file.fileType) // Associate model files to import 
                {
                    case "TS":
                        isTSRefresh = true;
                        result = await _fileDownloadInstance.DownloadFileAsync(modelImportId, modelNumber, file);
                        break;
                    case "SF":
                        isSFRefresh = true;
                        result = await _fileDownloadInstance.DownloadFileAsync(modelImportId, modelNumber, file);
                        break;
                    case "FW":
                        isFWRefresh = true;
                        result = await _fileDownloadInstance.DownloadFileAsync(modelImportId, modelNumber, file);
                        break;
                    // An unknown type is logged and skipped. result keeps the previous file's
                    // outcome, and that outcome is what the check below sees.
                    default:
                        AppFactory.Resolve<ILoggerService>().LogError("Specified FileType not handled : FileType - " + file.fileType, null);
                        break;
                }

                if (result.Status != DownloadResultStatus.Success)
                {
                    return result;
                }
            }

            // Cleanup runs only when the loop finishes without an early return. With an empty file
            // list, every flag stays false and all three types are removed for the model.
            DeleteObsoleteModelFiles(modelImportId, isTSRefresh, isSFRefresh, isFWRefresh, _fileDownloadInstance);

            return result;
        }

        /// <summary>
        /// By default the model row starts as not imported with Hash "0", and it records the
        /// current login, session token and local time.
        /// </summary>
        private ModelImport PopulateModelImport(string modelNo, string modelDesc, bool status = false, string hash = "0")
        {
            return new ModelImport
            {
                ModelNo = modelNo,
                Description = modelDesc,
                ImportStatus = status,
                Hash = hash,
                AppLoginId = AppState.AppLoginId,
                TokenId = AppState.UserSession,
                ImportDate = System.DateTime.Now
            };
        }

        private ServerModelFileRecord DeserializeModelData(string downloadedModelData)
        {
            return JsonConvert.DeserializeObject<ServerModelFileRecord>(downloadedModelData);
        }

        /// <summary>
        /// Maps the error reply's subCode to a status. A reply that deserializes to null, or an
        /// unlisted subCode, gives Failed. For example, subCode 12 gives NoModelInRegion.
        /// </summary>
        private DownloadResultStatus PopulateGlobalErrorCode(string downloadStr)
        {
            var result = DownloadResultStatus.Failed;
            ServerErrorCodeRecord errObj = JsonConvert.DeserializeObject<ServerErrorCodeRecord>(downloadStr);

            if (errObj != null)
            {
                switch (errObj.subCode)
                {
                    case 1:
                        result = DownloadResultStatus.UnAuthorised;
                        break;
                    case 10:    // The model that you are importing is no there in the server, 
                        result = DownloadResultStatus.ModelNotExistsInServer;
                        break;
                    case 12:
                        result = DownloadResultStatus.NoModelInRegion;
                        break;
                    default:
                        result = DownloadResultStatus.Failed;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// For each of the three types, when its flag is false, DeleteModelFileAsync removes the
        /// model's rows of that type and, when nothing else references the file, the local file
        /// too.
        /// </summary>
        private void DeleteObsoleteModelFiles(int modelImportId, bool isTSRefresh, bool isSFRefresh, bool isFMRefresh, IFileDownloader fileRecInstance)
        {
            if (!isTSRefresh)
            {
                fileRecInstance.DeleteModelFileAsync(modelImportId, "TS");
            }
            if (!isSFRefresh)
            {
                fileRecInstance.DeleteModelFileAsync(modelImportId, "SF");
            }
            if (!isFMRefresh)
            {
                fileRecInstance.DeleteModelFileAsync(modelImportId, "FW");
            }
        }
    }
}
