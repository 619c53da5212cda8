/*
 * Lists service reports for a machine number or a mission number, and downloads a document by id
 * under a given file name, returning a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IDocumentService
    {
        Task<IEnumerable<ServiceReport>> GetDocumentsForMachine(string machineNumber);
        Task<IEnumerable<ServiceReport>> GetDocumentsForMission(string missionNumber);
        Task<string> DownloadDocument(string documentId, string fileName);
    }
}
