/*
 * Mirrors the server's machine filter list and on/off flag in two properties. Each setter calls
 * the server first and changes the local value only after that call completes, so a failing call
 * leaves the local state as it was.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Repositories
{
    /// <summary>The user's machine filter (preferred machines) and whether it is on, as the server keeps them.</summary>
    public class MachineSelectionRepository : IMachineSelectionRepository
    {
        private readonly IMachineSelectionService machineSelectionService;

        public MachineSelectionRepository(IMachineSelectionService machineSelectionService)
        {
            this.machineSelectionService = machineSelectionService;
        }

        public bool IsMachineSelectionEnabled { get; private set; }

        /// <summary>
        /// Starts empty, which is also what Reset restores and what a null server answer becomes.
        /// </summary>
        public IEnumerable<string> MachineSelection { get; private set; } = new string[0];

        public async Task SetMachineSelectionEnabled(bool enabled)
        {
            await machineSelectionService.UpdatePreferredMachinesActive(enabled);
            IsMachineSelectionEnabled = enabled;
        }

        public async Task UpdateMachineSelection(string[] machineSelection)
        {
            await machineSelectionService.SetPreferredMachines(machineSelection);
            MachineSelection = machineSelection;
        }

        public async Task Refresh()
        {
            // Two requests in sequence: if the second throws, the flag has already been updated.
            IsMachineSelectionEnabled = await machineSelectionService.IsPreferredMachinesActive();
            MachineSelection = await machineSelectionService.GetPreferredMachines() ?? new string[0];
        }

        /// <summary>
        /// Clears only the local copy; the server is not called.
        /// </summary>
        public void Reset()
        {
            IsMachineSelectionEnabled = false;
            MachineSelection = new string[0];
        }
    }
}
