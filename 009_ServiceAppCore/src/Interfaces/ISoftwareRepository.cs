/*
 * Software store: problem classifications, stored software, its types, and software of one type,
 * with refresh always or only when empty, and reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface ISoftwareRepository
    {
        IEnumerable<SoftwareProblemClassification> GetClassifications();
        IList<Software> GetStoredSoftware();
        IList<string> GetStoredSoftwareTypes();
        IList<Software> GetStoredSoftwareByType(string type);
        Task RefreshSoftware();
        Task RefreshSoftwareIfEmpty();
        void Reset();
    }
}
