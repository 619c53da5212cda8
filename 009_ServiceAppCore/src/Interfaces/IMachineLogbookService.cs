/*
 * Gets logbook entries by equipment number and creates an entry for a product, returning the
 * resulting Logbook.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineLogbookService
    {
        Task<IEnumerable<Logbook>> EntriesForMachine(string equipmentNumber);
        Task<Logbook> CreateEntry(Logbook logbook, Product product);
    }
}
