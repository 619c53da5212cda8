/*
 * Reads and writes the preferred machines list and its active flag, all asynchronously.
 */
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineSelectionService
    {
        Task<string[]> GetPreferredMachines();
        Task<bool> IsPreferredMachinesActive();
        Task SetPreferredMachines(string[] machines);
        Task UpdatePreferredMachinesActive(bool isActive);
    }
}
