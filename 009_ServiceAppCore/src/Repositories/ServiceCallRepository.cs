/*
 * Keeps the in-memory list of service calls the app shows, merged from drafts saved as draft.json
 * under each call's documents folder and from calls fetched from the server. Refresh rebuilds the
 * list through LoadAllServiceCalls and LoadSentServiceCalls. Drafts the server already knows are
 * dropped and, when online, their draft files are deleted. Load failures are parked in a shared
 * exception field, so the list is still replaced before Refresh rethrows. The counting and cleanup
 * methods read only the list in memory, so they reflect the last Refresh or RefreshLocal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Repositories
{
    public class ServiceCallRepository : IServiceCallRepository
    {
        private readonly IServiceCallService serviceCallService;
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IServiceCallMediaRepository serviceCallMediaRepo;
        private readonly IServiceCallFileSystem fileSystem;

        /// <summary>
        /// Starts as an empty list through Reset in the constructor, so the getters never see null.
        /// </summary>
        private IList<ServiceCall> serviceCalls;
        /// <summary>
        /// Set inside LoadAllServiceCalls and rethrown by Refresh after the list has been assigned.
        /// </summary>
        private Exception exception;

        public ServiceCallRepository(IServiceCallService serviceCallService,
                                     ICountrySettingsService countrySettingsService,
                                     IMachineSelectionRepository machineSelectionRepo,
                                     IServiceCallMediaRepository serviceCallMediaRepo,
                                     IServiceCallFileSystem fileSystem)
        {
            this.serviceCallService = serviceCallService;
            this.countrySettingsService = countrySettingsService;
            this.machineSelectionRepo = machineSelectionRepo;
            this.serviceCallMediaRepo = serviceCallMediaRepo;
            this.fileSystem = fileSystem;
            Reset();
        }

        public IList<ServiceCall> GetStored() => serviceCalls;
        public ServiceCall GetStored(string callId) => serviceCalls.FirstOrDefault(s => s.CallId == callId);

        public async Task Refresh()
        {
            // Cleared first so that an error from an earlier refresh is not thrown again.
            exception = null;
            serviceCalls = await LoadAllServiceCalls();
            if(exception != null)
            {
                // serviceCalls has already been replaced at this point. It is empty after session
                // or authentication errors, and holds the drafts plus the previous remote calls
                // after an ApiException.
                throw exception;
            }
        }

        public async Task RefreshIfEmpty()
        {
            if (!serviceCalls.Any())
            {
                await Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the list without contacting the server: current drafts from disk come first,
        /// followed by the non-draft calls from the last load.
        /// </summary>
        public void RefreshLocal()
        {
            var remoteServiceCalls = serviceCalls
                .Where(s => !s.IsDraft)
                .ToList();

            var unsentItems = GetUnsent().ToList();
            foreach (var unsentItem in unsentItems)
            {
                // Remove drops a remote entry only when it compares equal to the draft under
                // ServiceCall's equality.
                remoteServiceCalls.Remove(unsentItem);
            }

            unsentItems.AddRange(remoteServiceCalls);
            serviceCalls = unsentItems;
        }

        public void Reset()
        {
            serviceCalls = new List<ServiceCall>();
        }

        public IEnumerable<ServiceCall> GetUnsent()
        {
            // Each stored call directory is read through LoadLocal. Directories without a
            // draft.json give null and are skipped, and the rest are sorted newest first by
            // CreationDate.
            return fileSystem.GetStoredServiceCalls()
                             .Select(LoadLocal)
                             .Where(sc => sc != null)
                             .OrderByDescending(c => c.CreationDate)
                             .ToList();
        }

        public void DeleteLocal(ServiceCall serviceCall, bool deleteMedia)
        {
            var documentsPath = fileSystem.GetServiceCallDocumentsPath(serviceCall.CallId);
            var filePath = Path.Combine(documentsPath, "draft.json");
            fileSystem.DeleteFile(filePath);
            if (deleteMedia)
            {
                // Deleting the documents directory also removes the call's media stored alongside
                // draft.json.
                fileSystem.DeleteDirectory(documentsPath);
            }
        }

        /// <summary>
        /// filePath is a call directory, not the JSON file itself.
        /// </summary>
        public ServiceCall LoadLocal(string filePath)
        {
            var serviceCallFile = Path.Combine(filePath, "draft.json");
            if (!fileSystem.FileExists(serviceCallFile))
            {
                return null;
            }

            var serviceCallDraftString = fileSystem.LoadJsonFromDisk(serviceCallFile);
            var serviceCall = JsonConvert.DeserializeObject<ServiceCall>(serviceCallDraftString);
            return serviceCall;
        }

        public bool StoreLocal(ServiceCall call)
        {
            var message = JsonConvert.SerializeObject(call);
            var filePath = fileSystem.GetServiceCallDocumentsPath(call.CallId);
            fileSystem.GuardPath(filePath);
            var serviceCallFile = Path.Combine(filePath, "draft.json");
            return fileSystem.SaveJsonToDisk(serviceCallFile, message);
        }

        private bool IsValidForMachineSelection(ServiceCall call)
        {
            // Software calls, and every call while machine selection is disabled, pass the filter.
            if (call.IsSoftwareServiceCall || !machineSelectionRepo.IsMachineSelectionEnabled)
            {
                return true;
            }

            // Calls without a product number also pass, so only calls with a product number
            // outside the selection are filtered out.
            if (string.IsNullOrWhiteSpace(call.AffectedProduct?.ProductNumber))
            {
                return true;
            }

            return machineSelectionRepo.MachineSelection.Contains(call.AffectedProduct.ProductNumber);
        }


        /// <summary>
        /// Counts every entry in ChatMessages of the active calls that pass the machine selection
        /// filter, so a call with three entries adds three.
        /// </summary>
        public int GetNumberOfUnreadMessages()
        {
            var callsHasUnreadMessage = GetActiveServiceCalls()
                .Where(call => call.ChatMessages != null)
                .Where(IsValidForMachineSelection)
                .SelectMany(call => call.ChatMessages);
            return callsHasUnreadMessage.Count();
        }

        public void DeleteMediaOfClosedServiceCalls()
        {
            // Uses the in-memory list, so it only affects calls that were closed as of the last
            // load.
            var closedServiceCalls = serviceCalls.Where(s => s.State == ServiceCallState.CallClosed).ToList();
            serviceCallMediaRepo.DeleteLocalMediaOfServiceCalls(closedServiceCalls);
        }

        public int GetNumberOfActiveCallsForProduct(Product product)
        {
            return GetActiveServiceCalls().Count(s => s.AffectedProductId == product.ProductNumber);
        }

        private async Task<IList<ServiceCall>> LoadAllServiceCalls()
        {
            var serviceCallResults = new List<ServiceCall>();
            try
            {
                // Drafts are loaded first, and LoadSentServiceCalls then removes from this same
                // list every draft whose CallId the server returned. For example, drafts A and B
                // with server calls B and C give A, B, C, with B taken from the server.
                serviceCallResults = GetUnsent().ToList();
                serviceCallResults.AddRange(await LoadSentServiceCalls(serviceCallResults, true));
            }
            catch (SessionInvalidException ex)
            {
                exception = ex;
                return new List<ServiceCall>();
            }
            catch (AuthenticationException ex)
            {
                exception = ex;
                return new List<ServiceCall>();
            }
            catch (ApiException ex)
            {
                // Offline fallback: the remaining drafts are combined with the remote calls of the
                // previous list, and the error is kept so that Refresh still throws it.
                var offlineServiceCalls = await LoadSentServiceCalls(serviceCallResults, false);
                serviceCallResults.AddRange(offlineServiceCalls);
                exception = ex;
            }

            // get rid of the closed calls after 30 days that should
            // not be shown to the user
            if (countrySettingsService.HasFunction(CountryFunctions.HideClosedCallsAfter30Days))
            {
                // Only closed calls are removed, and their age is measured from CreationDate
                // rather than from when they were closed.
                serviceCallResults.RemoveAll(s => s.State == ServiceCallState.CallClosed && (DateTime.Now - s.CreationDate).TotalDays > Constants.CountrySettings.NumberOfDaysToShowClosedCalls);
            }

            return serviceCallResults;
        }

        /// <summary>
        /// Mutates serviceCallsToFilter in place, which is how the caller's draft list loses the
        /// calls the server already has. During a Refresh the serviceCalls field still holds the
        /// previous list, because it is reassigned only after loading completes.
        /// </summary>
        private async Task<IEnumerable<ServiceCall>> LoadSentServiceCalls(
            ICollection<ServiceCall> serviceCallsToFilter, bool fetchFromSis)
        {
            // Offline, the remote calls of the previously loaded list stand in for the server
            // response; drafts merged earlier are left out, as the current drafts come from disk.
            var serviceCallResults = fetchFromSis ? await serviceCallService.GetServiceCalls() : serviceCalls?.Where(s => !s.IsDraft).ToList() ?? new List<ServiceCall>();
            foreach (var serviceCall in serviceCallResults)
            {
                // Drafts are matched to server calls by CallId only.
                var lastCallStored = serviceCallsToFilter.FirstOrDefault(c => c.CallId == serviceCall.CallId);
                if (lastCallStored != null)
                {
                    if (fetchFromSis)
                    {
                        // delete unsent sc (but _not_ the media. they have been used in the
                        // uploaded call and are still needed)
                        DeleteLocal(serviceCall, false);
                    }

                    // After this removal, the caller's list keeps only drafts that are not yet on
                    // the server.
                    serviceCallsToFilter.Remove(lastCallStored);
                }
            }

            return serviceCallResults;
        }

        private IEnumerable<ServiceCall> GetActiveServiceCalls()
        {
            // Only these three states count as active, so calls in any other state are left out of
            // the unread and per-product counts.
            var activeStates = new[] { ServiceCallState.CallOpen, ServiceCallState.CallWaitingForCustomer, ServiceCallState.CallInProcess };
            return serviceCalls.Where(sc => activeStates.Contains(sc.State)).ToList();
        }
    }
}
