/*
 * Asks the server for a region's hash and its model hash list and compares them with stored rows
 * to decide what needs downloading. CheckForUpdatesAsync maps the region reply to a
 * ServerModelStatus (Insert, Update, Nochange or an error kind). GetRegionModelsAsync drops models
 * whose number and hash already match the database. InsertOrUpdateRegionHashAsync then records the
 * region hash. All requests go through DownloadBase, which supplies DownloadStreamAsync,
 * ResponseErrorCodeString and FileNameHashComparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Model;
using Newtonsoft.Json;
using System.Net.Http;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.Controller.Downloads
{
    internal class RegionDownloader : DownloadBase, IRegionDownloader
    {
        /// <summary>
        /// The region code is put into the URL in place of REGIONCODE before the request.
        /// </summary>
        public async Task<ServerRegionRecord> CheckForUpdatesAsync(string region)
        {
            ServerRegionRecord serRegionRec = new ServerRegionRecord();
            var result = await DownloadStreamAsync(Constants.GetRegionHashUrl.Replace(Constants.RegionCodeString, region));

            if (result.Status == DownloadResultStatus.Success)
            {
                var stringContent = DiagUtil.ConvertStream2String(result.FileStream);
                if (string.IsNullOrWhiteSpace(stringContent))
                {
                    serRegionRec.ServerModelstatus = ServerModelStatus.Error;
                    return serRegionRec;
                }
                // The body is upper-cased before searching for ResponseErrorCodeString; a match is
                // read as a server error record and mapped by sub-code instead of being parsed as
                // region data.
                if (stringContent.ToUpperInvariant().Contains(ResponseErrorCodeString))
                {
                    return PopulateGlobalErrorCode(serRegionRec, stringContent);
                }
                serRegionRec = DeserializeRegionData(stringContent);
                var regList = await AppFactory.GetDb().GetFullRegionData(region);
                if (regList != null)
                {
                    // A stored row means the hashes are compared; no stored row means the region
                    // was never saved, so the caller should insert it.
                    if (regList.Count > 0)
                        return UpdateCheck(regList[0], serRegionRec);
                    else
                    {
                        serRegionRec.ServerModelstatus = ServerModelStatus.Insert;
                        return serRegionRec;
                    }

                }
            }
            else if (result.Status == DownloadResultStatus.UnAuthorised)
            {
                // An unauthorised download skips parsing and only marks the status.
                serRegionRec.ServerModelstatus = ServerModelStatus.UnAuthorised;
            }
            else
            {
                serRegionRec.ServerModelstatus = ServerModelStatus.Error;
                AppFactory.Resolve<ILoggerService>().LogError("RegionDownloader - CheckForUpdatesAsync() - RegionHashData Returns the invalid status : " + result.Status, null);
            }
            return serRegionRec;
        }

        /// <summary>
        /// Returns only the models that need downloading. An empty body or an error body returns a
        /// fresh record whose Status this method does not set.
        /// </summary>
        public async Task<ServerModelRecord> GetRegionModelsAsync(string region)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("RegionDownloader - GetRegionModelsAsync() Requested Region : " + region);
            ServerModelRecord serRegionModelRec = new ServerModelRecord();
            var result = await DownloadStreamAsync(Constants.GetAllModelsHashUrl.Replace(Constants.RegionCodeString, region));

            if (result.Status == DownloadResultStatus.Success)
            {
                var stringContent = DiagUtil.ConvertStream2String(result.FileStream);
                if (string.IsNullOrWhiteSpace(stringContent))
                {
                    return serRegionModelRec;
                }
                if (stringContent.ToUpperInvariant().Contains(ResponseErrorCodeString))
                {
                    return serRegionModelRec;
                }
                serRegionModelRec = DeserializeRegionModelData(stringContent);
                List<ModelRec> listObjects = new List<ModelRec>(serRegionModelRec.modelHashes);

                // Stored models are looked up by AppState.RegionId, not by the region argument, so
                // both must refer to the same region.
                var regModelIds = await AppFactory.GetDb().GetModelsWithRegionAsync(AppState.RegionId);
                if (regModelIds != null && regModelIds.Count > 0)
                {
                    foreach (var model in regModelIds)
                    {
                        // A model is dropped only when both number and hash equal a stored row.
                        // For example, server model X with hash h2 stays in the list when the
                        // stored X has hash h1.
                        listObjects.RemoveAll(x => (x.modelNumber == model.ModelNo) && (x.modelHash == model.Hash));
                    }
                }
                serRegionModelRec.modelHashes = listObjects.ToArray();
                serRegionModelRec.Status = DownloadResultStatus.Success;
            }
            return serRegionModelRec;
        }

        /// <summary>
        /// Looks up the row by region and stores regionShortName in it. An existing row keeps its
        /// FullLoadId and is updated; otherwise a new row is inserted. The hash defaults to "0" and
        /// the status to false.
        /// </summary>
        public async Task InsertOrUpdateRegionHashAsync(string resgionShortName, string region, string hash = "0", bool status = false)
        {
            FullLoad fullLoadRec = PopulateRegionModel(resgionShortName, hash, status);
            var fullRegion = await AppFactory.GetDb().GetFullRegionData(region);
            if (fullRegion.Count > 0)
            {
                fullLoadRec.FullLoadId = fullRegion[0].FullLoadId;
                await AppFactory.GetDb().UpdateRegion(fullLoadRec);
            }
            else
            {
                await AppFactory.GetDb().InsertFullLoadDataAsync(fullLoadRec);
            }
        }

        /// <summary>
        /// The new record is stamped with the local time and Version 1.
        /// </summary>
        private FullLoad PopulateRegionModel(string regionShortName, string hash = "0", bool status = false)
        {
            return new FullLoad()
            {
                Region = regionShortName,
                Hash = hash,
                FullLoadDate = DateTime.Now,
                Status = status,
                Version = 1
            };
        }
        /// <summary>
        /// Gives only two outcomes: Nochange when FileNameHashComparison says so, and Update for
        /// every other result.
        /// </summary>
        private ServerRegionRecord UpdateCheck(FullLoad fullLoadRec, ServerRegionRecord serverRegionRec)
        {
            if (FileNameHashComparison(fullLoadRec.Region, fullLoadRec.Hash, serverRegionRec.regionShortName, serverRegionRec.regionHash) == ServerModelStatus.Nochange)
            {
                serverRegionRec.ServerModelstatus = ServerModelStatus.Nochange;
                return serverRegionRec;
            }
            serverRegionRec.ServerModelstatus = ServerModelStatus.Update;
            return serverRegionRec;
        }

        private ServerRegionRecord DeserializeRegionData(string downloadedRegionData)
        {
            return JsonConvert.DeserializeObject<ServerRegionRecord>(downloadedRegionData);
        }

        private ServerModelRecord DeserializeRegionModelData(string downloadedRegionModelData)
        {
            return JsonConvert.DeserializeObject<ServerModelRecord>(downloadedRegionModelData);
        }

        /// <summary>
        /// Sub-code 1 maps to UnAuthorised, 10 and 12 to NoModelsInRegion, and any other code to
        /// Error; if deserialisation yields null, the record comes back unchanged.
        /// </summary>
        private ServerRegionRecord PopulateGlobalErrorCode(ServerRegionRecord serverRegionRec, string downloadStr)
        {
            var serverResponse = JsonConvert.DeserializeObject<ServerErrorCodeRecord>(downloadStr);
            if (serverResponse != null)
            {
                switch (serverResponse.subCode)
                {
                    case 1:
                        serverRegionRec.ServerModelstatus = ServerModelStatus.UnAuthorised;
                        break;
                    case 10:
                    case 12:
                        serverRegionRec.ServerModelstatus = ServerModelStatus.NoModelsInRegion;
                        break;
                    default:
                        serverRegionRec.ServerModelstatus = ServerModelStatus.Error;
                        break;
                }
            }
            return serverRegionRec;
        }

        private Dictionary<string, string> RegionCompare(Dictionary<string, string> client, Dictionary<string, string> server, IEqualityComparer<string> valueComparer)
        {
            if (client == server)
            {
                return server;
            }
            if (client == null || server == null)
            {
                return server;
            }
            valueComparer = valueComparer ?? EqualityComparer<string>.Default;
            foreach (var kvp in client)
            {
                string otherValue;
                server.TryGetValue(kvp.Key, out otherValue);
                if (valueComparer.Equals(kvp.Value, otherValue))
                {
                    server.Remove(kvp.Key);
                }
            }
            return server;
        }
    }
}
