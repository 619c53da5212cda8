/*
 * Brings one server-listed model file into local storage and the file-record table, and removes a
 * model's records and files for a type the server no longer lists. DownloadFileAsync looks up
 * existing records by file name and type and picks one of three paths: first download and insert,
 * reuse or re-download for a model not yet mapped, or refresh the model's own record. Each path
 * uses FileNameHashComparison against the stored hash to avoid needless downloads. After a
 * successful write, the path builds a TestScriptWallet row with PopulateFileRecordData and then
 * inserts or updates it.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.Threading.Tasks;

namespace ServiceApp.Core.Controller.Downloads
{
    internal class FileDownloader : DownloadBase, IFileDownloader
    {
        /// <summary>
        /// First, make an entry in ModelImport table for Model Info.
        /// The filerecord inserted with ModelImportId as Foreign key.
        /// 
        /// This way files and models are isolated instead of directly recording them together with file path.
        /// This is done to avoid, multiple files, since the same file can be mapped with different models.
        /// 
        /// </summary>
        public async Task<DownloadFileRecord> DownloadFileAsync(int modelImportId, string modelNo, ModelFileRecord serverModelFileRec)
        {
            // Returned as-is when the file name is blank or modelImportId is not positive, so no
            // download is attempted.
            DownloadFileRecord returnVal = new DownloadFileRecord();

            if (!string.IsNullOrWhiteSpace(serverModelFileRec.fileName) && modelImportId > 0)
            {
                // A file with no hash is logged but reported as Success without downloading, so
                // the caller moves on to the next file instead of stopping.
                if (string.IsNullOrWhiteSpace(serverModelFileRec.fileHash))
                {
                    AppFactory.Resolve<ILoggerService>().LogError("FileHash Empty for the given file. FileName - " + serverModelFileRec.fileName,null);

                    returnVal.Status = DownloadResultStatus.Success;
                    return returnVal;
                }
                AppFactory.Resolve<ILoggerService>().LogInfo("FileDownloader - DownloadFileAsync() -  File to be downloaded : " + serverModelFileRec.fileName);

                var dbFileList = new System.Collections.Generic.List<TestScriptWallet>();

                // Records matching this file name and type. The list is then searched for this
                // model's id to choose the branch.
                dbFileList = await AppFactory.GetDb().GetFileRecordAsync(serverModelFileRec.fileName, serverModelFileRec.fileType, -1);

                if (dbFileList.Count <= 0) //No Data POPULATED
                {
                    returnVal = await DownloadAndInsertType1Async(modelImportId, modelNo, serverModelFileRec.fileType, serverModelFileRec);
                }
                else if (dbFileList.FindIndex(x => x.ModelImportId == modelImportId) < 0) //File is not mapped with this Model.
                {
                    // The file is known under another model, so the first matching record is the
                    // reference for the hash comparison and the possible reuse of its local path.
                    returnVal = await DownloadAndInsertType2Async(modelImportId, modelNo, serverModelFileRec.fileType, serverModelFileRec, dbFileList[0]);
                }
                else //File is already mapped with this Model.(Process - check whether file is updateddata, if yes then download and Update the filerecord)
                {
                    returnVal = await DownloadAndUpdateAsync(modelImportId, modelNo, serverModelFileRec.fileType, serverModelFileRec, dbFileList.Find(x => x.ModelImportId == modelImportId));
                }
            }
            return returnVal;
        }

        /// <summary>
        /// deletes Model Files When file is not in server for Specified Model
        /// </summary>
        /// <param name="modelImportId"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public async Task DeleteModelFileAsync(int modelImportId, string fileType)
        {
            // An empty name with this modelImportId selects the model's records of this type. Only
            // the first record's name and path are used for the local-file cleanup.
            var fileRec = await AppFactory.GetDb().GetFileRecordAsync("", fileType, modelImportId);
            if (fileRec != null && fileRec.Count > 0)
            {
                await AppFactory.GetDb().DeleteModelFilesAsync(modelImportId, fileType);

                // After this model's rows are removed, the name/type lookup is repeated. The local
                // file is deleted only when that lookup comes back empty.
                var retFileRec = await AppFactory.GetDb().GetFileRecordAsync(fileRec[0].FileName, fileType, -1);
                if (retFileRec != null && retFileRec.Count < 1)
                {
                    try
                    {
                        // Failures while deleting the local file are logged and do not undo the
                        // removal of the database rows already done above.
                        AppFactory.Resolve<IPlatformService>().DeleteFile(fileRec[0].LocalPath, fileRec[0].FileName, fileType);
                    }
                    catch (Exception ex)
                    {
                        AppFactory.Resolve<ILoggerService>().LogError("Delete Local file exception", ex);
                    }
                }
            }
        }

        private async Task<DownloadFileRecord> DownloadAndInsertType1Async(int modelImportId, string modelNo, string fileType, ModelFileRecord modelRec)
        {
            DownloadFileRecord downloadFileRec = new DownloadFileRecord();

            // Script files ("TS") are written with encryption requested; all other types are
            // written as received.
            if(fileType == "TS")
            {
                downloadFileRec = await DownloadFileStreamAsync(modelNo, modelRec.fileName, fileType, true);
            }
            else
            {
                downloadFileRec = await DownloadFileStreamAsync(modelNo, modelRec.fileName, fileType, false);
            }

            // A database row is written only after the file is on disk. On failure, the download
            // record is returned with no row change.
            if (downloadFileRec.FileWriteStatus)
            {
                var fileRec = PopulateFileRecordData(modelImportId, fileType, downloadFileRec.FilePath, downloadFileRec.FileWriteStatus, modelRec);
                await InsertOrUpdateFileRecordWallet(fileRec);
            }

            return downloadFileRec;
        }

        private async Task<DownloadFileRecord> DownloadAndInsertType2Async(int modelImportId, string modelNo, string fileType, ModelFileRecord serverModelFileRec, TestScriptWallet existingFileRec)
        {
            DownloadFileRecord returnVal = new DownloadFileRecord();
            // The existing record has the same name as the server file, so this is in effect a
            // hash comparison. Equal hashes mean the shared local copy can be reused.
            if (FileNameHashComparison(existingFileRec.FileName, existingFileRec.Hash, serverModelFileRec.fileName, serverModelFileRec.fileHash) == ServerModelStatus.Nochange)
            {
                // Same content as the shared file, so only this model's mapping row for the type is
                // added or replaced and the existing local path is reused without downloading.
                var fileRec = PopulateFileRecordData(modelImportId, fileType, existingFileRec.LocalPath, existingFileRec.Status, serverModelFileRec);

                await InsertOrUpdateFileRecordWallet(fileRec);
                returnVal.Status = DownloadResultStatus.Success;
                returnVal.FilePath = existingFileRec.LocalPath;
                returnVal.FileWriteStatus = existingFileRec.Status;
            }
            else
            {
                // The content changed, so the file is downloaded again and inserted or updated for
                // this model. After a successful write, the server name and hash are written to
                // the records for this name and type.
                returnVal = await DownloadAndInsertType1Async(modelImportId, modelNo, fileType, serverModelFileRec);
                if (returnVal.FileWriteStatus)
                {
                    await AppFactory.GetDb().UpdateFileRecordWithFileNameAndHash(serverModelFileRec.fileName, serverModelFileRec.fileHash, fileType);
                }
            }
            return returnVal;
        }

        private async Task<DownloadFileRecord> DownloadAndUpdateAsync(int modelImportId, string modelNo, string fileType, ModelFileRecord serverModelFileRec, TestScriptWallet existingFileRec)
        {
            DownloadFileRecord returnVal = new DownloadFileRecord();
            // The model already maps this file. An unchanged hash returns its stored path and
            // status, with no request made.
            if (FileNameHashComparison(existingFileRec.FileName, existingFileRec.Hash, serverModelFileRec.fileName, serverModelFileRec.fileHash) == ServerModelStatus.Nochange)
            {
                returnVal.Status = DownloadResultStatus.Success;
                returnVal.FilePath = existingFileRec.LocalPath;
                returnVal.FileWriteStatus = existingFileRec.Status;
            }
            else
            {
                // The existing row's id is passed on so that the update overwrites this model's
                // row instead of adding a new one.
                returnVal = await DownloadAndDBUpdateAsync(existingFileRec.TestScriptWalletId, modelImportId, modelNo, fileType, serverModelFileRec);
                if (returnVal.FileWriteStatus)
                {
                    await AppFactory.GetDb().UpdateFileRecordWithFileNameAndHash(serverModelFileRec.fileName, serverModelFileRec.fileHash, fileType);
                }
            }
            return returnVal;
        }

        private async Task<DownloadFileRecord> DownloadAndDBUpdateAsync(int testScriptWalletId, int modelImportId, string modelNo, string fileType, ModelFileRecord modelRec)
        {
            DownloadFileRecord downloadFileRec = new DownloadFileRecord();

            if (fileType == "TS")
            {
                downloadFileRec = await DownloadFileStreamAsync(modelNo, modelRec.fileName, fileType, true);
            }
            else
            {
                downloadFileRec = await DownloadFileStreamAsync(modelNo, modelRec.fileName, fileType, false);
            }

            if (downloadFileRec.FileWriteStatus)
            {
                var fileRec = PopulateFileRecordData(modelImportId, fileType, downloadFileRec.FilePath, downloadFileRec.FileWriteStatus, modelRec);
                // Setting the id makes UpdateFileRecordAsync target the existing row that the
                // caller found.
                fileRec.TestScriptWalletId = testScriptWalletId;
                await AppFactory.GetDb().UpdateFileRecordAsync(fileRec);
            }

            return downloadFileRec;
        }

        private async Task InsertOrUpdateFileRecordWallet(TestScriptWallet fileRec)
        {
            // The lookup by model and type, with no name, keeps at most one row per model and type
            // on this path. A row that exists takes on its id and is overwritten, even when it
            // named a different file.
            var dbFileExist = await AppFactory.GetDb().GetFileRecordAsync("", fileRec.FileType, fileRec.ModelImportId);

            if (dbFileExist.Count > 0)
            {
                fileRec.TestScriptWalletId = dbFileExist[0].TestScriptWalletId;
                await AppFactory.GetDb().UpdateFileRecordAsync(fileRec);
            }
            else
            {
                await AppFactory.GetDb().InsertFileRecordAsync(fileRec);
            }
        }

        /// <summary>
        /// Builds the row from the server metadata. Hash comes from the server, and Status reflects
        /// the write result or the stored status being reused.
        /// </summary>
        private TestScriptWallet PopulateFileRecordData(int modelImportId, string fileType, string filePath, bool status, ModelFileRecord modelRec)
        {
            var fileRecordData = new TestScriptWallet
            {
                ModelImportId = modelImportId,
                FileType = fileType,
                LocalPath = filePath,
                Status = status,
                FileName = modelRec.fileName,
                Hash = modelRec.fileHash,
                DocumentDescription = modelRec.documentDescription,
                NodeAddress = modelRec.nodeAddress,
                PartDescription = modelRec.partDescription,
                PartNumber = modelRec.partNumber,
                ReleaseDate = (String.IsNullOrWhiteSpace(modelRec.releaseDate)) ? default(DateTime) : DateTime.ParseExact(modelRec.releaseDate, "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                TestScripDownloadDate = DateTime.Now,
                StatusMessage = modelRec.category
            };
            return fileRecordData;
        }
    }
}
