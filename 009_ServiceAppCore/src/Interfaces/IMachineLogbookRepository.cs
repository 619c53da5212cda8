/*
 * Fetches logbook entries for a product asynchronously, returned as a sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineLogbookRepository
    {
        Task<IEnumerable<Logbook>> FetchEntries(Product product);
    }
}
