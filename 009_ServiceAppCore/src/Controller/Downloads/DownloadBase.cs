/*
 * Fetches files and data from the download server over HTTP and, when asked, writes the body to a
 * local download path. The public download methods all call the private DownloadFileStreamAsync,
 * which builds an HttpClient with the session and API-key headers and maps the HTTP outcome onto a
 * DownloadFileRecord. The file-oriented overloads then ask the platform service for a local path
 * and write the response stream there, setting FileWriteStatus only when that write succeeds.
 * FileNameHashComparison is a shared helper that subclasses use to decide between insert, update
 * and no change for a name/hash pair.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ServiceApp.Core.Controller.Downloads
{
    public abstract class DownloadBase
    {
        /// <summary>
        /// Marker that subclasses look for in an upper-cased response body to tell a server error
        /// reply from the expected payload; because the marker is itself upper case, it matches in
        /// any casing.
        /// </summary>
        public readonly string ResponseErrorCodeString = "GLOBALCODE";

        /// <summary>
        /// This is used to identify what operation need to be performed with dataset
        /// with respect to New Data set(S) and Existing DataSet(M)
        /// </summary>
        /// <param name="clientFileName"></param>
        /// <param name="clientFileHash"></param>
        /// <param name="serFilename"></param>
        /// <param name="serFilehash"></param>
        /// <returns></returns>
        public ServerModelStatus FileNameHashComparison(string clientFileName, string clientFileHash, string serFilename, string serFilehash)
        {
            // Each side becomes a one-entry dictionary keyed by name, so the loop below compares
            // names first and then hashes. A null name makes the Dictionary initializer throw.
            var S = CreateAndReturnDictionary(clientFileName, clientFileHash);
            var M = CreateAndReturnDictionary(serFilename, serFilehash);

            if (S == M)
            {
                return ServerModelStatus.Nochange;
            }   // Return No Change if both are same.

            IEqualityComparer<string> comparer = EqualityComparer<string>.Default;
            // The loop body returns on its first pass, and S holds exactly one entry, so only that
            // entry is ever checked. For example, client ("a.bin","h1") against server
            // ("a.bin","h2") finds the key, sees the hashes differ, and returns Update.
            foreach (var s in S)
            {
                string m;
                // The names differ (the default comparer is ordinal and case-sensitive), so the
                // server entry is treated as a new file.
                if (!M.TryGetValue(s.Key, out m))
                {
                    return ServerModelStatus.Insert;
                }
                // Same name, so the result depends only on an ordinal comparison of the two hash
                // strings; two null hashes count as equal.
                if (!comparer.Equals(s.Value, m))
                {
                    return ServerModelStatus.Update;
                }
                else
                {
                    return ServerModelStatus.Nochange;
                }
            }
            return ServerModelStatus.Insert;
        }

        /// <summary>
        /// Create Dictionary & Return it
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private Dictionary<string, string> CreateAndReturnDictionary(string key, string value)
        {
            return new Dictionary<string, string> { { key, value } };
        }

        /// <summary>
        /// Downloads one model file with a GET and stores it locally. When the names fail
        /// validation, or the request or write fails, the record comes back with FileWriteStatus
        /// false.
        /// </summary>
        public async Task<DownloadFileRecord> DownloadFileStreamAsync(string modelNo, string fileName, string fileType, bool needEncryption = false)
        {
            // modelNo and fileName become URL segments and are also passed to the local-path
            // lookup, so each must be a single path component.
            if (!IsPlainName(modelNo) || !IsPlainName(fileName))
            {
                AppFactory.Resolve<ILoggerService>().LogError("DownloadBase - DownloadFileStreamAsync() - Invalid file name : " + fileName, null);
                return new DownloadFileRecord();
            }

            // String replacement with country code
            var getFileurl = Constants.GetFileUrl.Replace(Constants.RegionCodeString, AppState.Region);

            // The URL is the region-specific base followed by model/type/file, for example base +
            // "M100/TS/a.bin".
            var downloadURL = getFileurl + modelNo + "/" + fileType + "/" + fileName;

            //File downloading from server
            var ret = await DownloadFileStreamAsync(downloadURL, false);

            //Download Success
            if (ret.Status == DownloadResultStatus.Success)
            {
                // FilePath is set before the write is attempted, so a record with a path but
                // FileWriteStatus false means the write failed.
                ret.FilePath = AppFactory.Resolve<IPlatformService>().GetLocalDownloadPath(modelNo, fileName, fileType);
               
                if (AppFactory.Resolve<IPlatformService>().WriteFile(ret.FilePath, ret.FileStream, needEncryption))
                {
                    ret.FileWriteStatus = true;
                    AppFactory.Resolve<ILoggerService>().LogInfo("DownloadBase - DownloadFileStreamAsync() - File Downloded Successfully - FileName : " + fileName);
                }
            }
            return ret;
        }

        /// <summary>
        /// A name passes only when it is not blank, contains no '/' or '\\', is unchanged by
        /// Path.GetFileName, and is not "." or "..". For example, "a.bin" passes, while "x/a.bin"
        /// and ".." fail.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name.IndexOfAny(new[] { '/', '\\' }) < 0
                && name == Path.GetFileName(name)
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Fetches a URL with a GET and hands the response stream back to the caller without
        /// writing it to disk.
        /// </summary>
        public async Task<DownloadFileRecord> DownloadStreamAsync(string url)
        {
            DownloadFileRecord ret = await DownloadFileStreamAsync(url, false);
            AppFactory.Resolve<ILoggerService>().LogInfo("DownloadBase - DownloadStreamAsync() - Download File Stream completed. Status : " + ret.Status);
            return ret;
        }

        /// <summary>
        /// Like the model-file download, but the caller supplies the URL and the folder, name and
        /// type for the local path, and can choose a POST. The file is never written with
        /// encryption.
        /// </summary>
        public async Task<DownloadFileRecord> DownloadServiceModuleStreamAsync(string url, string smFolderName, string smFileName, string smFileType, bool isPostCall = false)
        {
            DownloadFileRecord ret = await DownloadFileStreamAsync(url, isPostCall);
            if (ret.Status == DownloadResultStatus.Success)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("DownloadBase - DownloadServiceModuleStreamAsync() - Model GetInfo Downloded Successfully");
                ret.FilePath = AppFactory.Resolve<IPlatformService>().GetLocalDownloadPath(smFolderName, smFileName, smFileType);

                if (AppFactory.Resolve<IPlatformService>().WriteFile(ret.FilePath, ret.FileStream, false))
                {
                    ret.FileWriteStatus = true;
                    AppFactory.Resolve<ILoggerService>().LogInfo("DownloadBase - DownloadServiceModuleStreamAsync() - File Downloded Successfully - FileName : " + smFileName);
                }
            }
            return ret;
        }

        /// <summary>
        /// Download File from Server
        /// </summary>
        /// <param name="downloadURL"></param>
        /// <returns></returns>
        private async Task<DownloadFileRecord> DownloadFileStreamAsync(string downloadURL, bool isPostCall = false)
        {
            // Fresh record that is returned unchanged on network exceptions and on non-success
            // statuses other than 401.
            var returnVal = new DownloadFileRecord();

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(Settings.DownloadServerTimeout);

                // Every request carries the current user session and the download API key as
                // default headers.
                httpClient.DefaultRequestHeaders.Add(Constants.ServerSessionName, AppState.UserSession);
                httpClient.DefaultRequestHeaders.Add(Constants.APIKeyName, Constants.DownloadAPIKey);

                try
                {
                    HttpResponseMessage responseMessage = new HttpResponseMessage();
                    if (isPostCall)
                    {
                        // The POST body is the JSON of a newly constructed ServiceFirmupdateWallet
                        // with no fields set here.
                        var installation_status = new ServiceFirmupdateWallet();

                        StringContent content = new StringContent(JsonConvert.SerializeObject(installation_status), System.Text.Encoding.UTF8, "application/json");
                        // POST calls replace the general download timeout with the firmware
                        // timeout before the request is sent.
                        httpClient.Timeout = TimeSpan.FromSeconds(Settings.DownloadSMFirmwareTimeout);
                        responseMessage = await httpClient.PostAsync(downloadURL, content);
                    }
                    else
                    {
                        responseMessage = await httpClient.GetAsync(downloadURL);
                    }

                    AppFactory.Resolve<ILoggerService>().LogInfo("DownloadBase - DownloadFileStreamAsync() - IsSuccessStatusCode : " + responseMessage.IsSuccessStatusCode + " StatusCode : " + responseMessage.StatusCode);
                    // Only a 2xx response yields Success and a body stream. A 401 maps to
                    // UnAuthorised, and every other status leaves Status at its initial value.
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        returnVal.Status = DownloadResultStatus.Success;
                        returnVal.FileStream = await responseMessage.Content.ReadAsStreamAsync();
                    }
                    else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        returnVal.Status = DownloadResultStatus.UnAuthorised;
                    }
                }
                catch (Exception ex)
                {
                    AppFactory.Resolve<ILoggerService>().LogError("DownloadBase -  DownloadFileStreamAsync() : Exception", ex);
                }

                return returnVal;
            }
        }
    }
}
