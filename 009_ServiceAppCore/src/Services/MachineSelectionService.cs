/*
 * Reads and writes a user's preferred machine list and a flag that switches that preference on or
 * off, each through one authenticated POST to a user endpoint on the injected API client. The
 * getters send an empty BaseRequest and unwrap a single field of the response. The setters await
 * the call and discard the response.
 */
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class MachineSelectionService : IMachineSelectionService
    {
        private readonly IApiClient apiClient;

        public MachineSelectionService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<string[]> GetPreferredMachines()
        {
            // Nothing is cached here, so every call reaches the server and returns its current
            // list.
            PreferredMachinesDto preferredMachines = await apiClient.PostRequestAuthenticated<PreferredMachinesDto, BaseRequest>("user/getpreferredmachines", new BaseRequest());
            return preferredMachines.PreferredMachines;
        }

        public async Task SetPreferredMachines(string[] machines)
        {
            // The array is sent as given, and the call is awaited so any exception from the API
            // client reaches the caller.
            await apiClient.PostRequestAuthenticated<PreferredMachinesDto, SetPreferredMachinesDto>("user/setpreferredmachines", new SetPreferredMachinesDto
            {
                PreferredMachines = machines
            });
        }

        public async Task UpdatePreferredMachinesActive(bool isActive)
        {
            await apiClient.PostRequestAuthenticated<PreferredMachinesActiveDto, BaseRequest>("user/setpreferredmachinesactive", new SetPreferredMachinesActiveDto
            {
                PreferredMachinesActive = isActive
            });
        }

        public async Task<bool> IsPreferredMachinesActive()
        {
            PreferredMachinesActiveDto preferredMachinesActive = await apiClient.PostRequestAuthenticated<PreferredMachinesActiveDto, BaseRequest>("user/getpreferredmachinesactive", new BaseRequest());
            return preferredMachinesActive.PreferredMachinesActive;
        }
    }
}
