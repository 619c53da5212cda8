/*
 * Fetches document lists for a machine or for a mission through authenticated POST calls, and
 * downloads single documents into a cache subfolder. Each method builds its request object and
 * returns the API client's result unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class DocumentService : IDocumentService
    {
        private readonly IApiClient apiClient;
        private readonly IFileSystem fileSystem;

        public DocumentService(
            IApiClient apiClient,
            IFileSystem fileSystem)
        {
            this.apiClient = apiClient;
            this.fileSystem = fileSystem;
        }

        public async Task<IEnumerable<ServiceReport>> GetDocumentsForMachine(string machineNumber)
        {
            var request = new GetDocumentsForMachineRequest
            {
                MachineNumber = machineNumber
            };

            // The request is passed with BaseRequest as its type argument while its runtime type
            // is the machine-specific request.
            IEnumerable<ServiceReport> response = await apiClient
                .PostRequestAuthenticated<IEnumerable<ServiceReport>, BaseRequest>(
                    "/document/getdocumentsformachine",
                    request);

            return response;
        }

        public async Task<IEnumerable<ServiceReport>> GetDocumentsForMission(string missionNumber)
        {
            var request = new GetDocumentsForMissionRequest
            {
                MissionNumber = missionNumber
            };

            IEnumerable<ServiceReport> response = await apiClient.
                PostRequestAuthenticated<IEnumerable<ServiceReport>, BaseRequest>(
                    "/document/getdocumentsformission",
                    request);

            return response;
        }

        /// <summary>
        /// The target folder is the "ServiceReport" subfolder of the cache path, and GuardPath is
        /// called on it before the download starts.
        /// </summary>
        public async Task<string> DownloadDocument(string documentId, string fileName)
        {
            string filePath = Path.Combine(fileSystem.GetCachePath(), "ServiceReport");
            fileSystem.GuardPath(filePath);

            var request = new DownloadDocumentRequest
            {
                DocumentId = documentId,
                FileName = fileName
            };

            // The string returned by the API client is passed back unchanged.
            string response = await apiClient
                .DownloadFileAuthenticated<DownloadDocumentRequest>(
                    "/document/downloaddocument",
                    filePath,
                    request);

            return response;
        }
    }
}
