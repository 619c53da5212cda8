/*
 * Machine selection store: whether selection is enabled, the selected machines as strings, async
 * setters for both, refresh and reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface IMachineSelectionRepository
    {
        bool IsMachineSelectionEnabled { get; }
        IEnumerable<string> MachineSelection { get; }
        Task SetMachineSelectionEnabled(bool enabled);
        Task UpdateMachineSelection(string[] machineSelection);
        Task Refresh();
        void Reset();
    }
}
