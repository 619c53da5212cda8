/*
 * Asks the logbook service for a machine's entries by its product number and sorts them on the
 * device; nothing is kept, so every call queries the service again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    public class MachineLogbookRepository : IMachineLogbookRepository
    {
        private readonly IMachineLogbookService machineLogbookService;

        public MachineLogbookRepository(IMachineLogbookService machineLogbookService)
        {
            this.machineLogbookService = machineLogbookService;
        }

        /// <summary>The machine's logbook, latest entry first.</summary>
        public async Task<IEnumerable<Logbook>> FetchEntries(Product product) =>
            (await machineLogbookService.EntriesForMachine(product.ProductNumber)).OrderByDescending(l => l.CreationDate).ToList();
    }
}
