/*
 * Backs a list of service calls that the owning screen adjusts through delegates: an optional
 * filter, hooks before and after a refresh, and a hook before a call opens. Refresh checks the
 * read-cases permission, then fetches calls and prunes media through the repositories. Reload then
 * passes the stored calls through the filter into FilteredServiceCalls. Selecting a call opens
 * either the draft editor or the details page, then clears the selection. A messenger subscription
 * refreshes the list when media is uploaded for a call that is currently shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels.Components
{
    public class CallListViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService navigationService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IServiceCallRepository serviceCallRepository;
        private readonly IServiceCallMediaRepository mediaRepository;
        private readonly IUserRolesRepository userRolesRepository;
        /// <summary>
        /// The token is kept in a field because the MvvmCross messenger keeps a subscription only
        /// while its token is held.
        /// </summary>
        private readonly MvxSubscriptionToken mediaUploadedToken;

        private ServiceCall selectedServiceCall;
        private string statusMessage;
        private IList<ServiceCall> filteredServiceCalls;
        private bool isRefreshing;
        private bool isReadCasesEnabled = true;

        /// <summary>
        /// willRefresh and didRefresh are invoked without awaiting their tasks, so their work may
        /// still run while Refresh continues.
        /// </summary>
        private readonly Func<Task> willRefresh;
        private readonly Func<ServiceCall, Task> willOpenServiceCall;
        private readonly Func<IList<ServiceCall>, IList<ServiceCall>> filter;
        private readonly Func<Task> didRefresh;
        /// <summary>
        /// This stays false until the first successful fetch. Until then Reload leaves
        /// StatusMessage alone for an empty list, so no "no calls" text shows before any data has
        /// loaded.
        /// </summary>
        private bool didFetch;

        public bool IsReadCasesEnabled
        {
            get => isReadCasesEnabled;
            set => SetProperty(ref isReadCasesEnabled, value);
        }

        public ServiceCall SelectedServiceCall
        {
            get => selectedServiceCall;
            set
            {
                SetProperty(ref selectedServiceCall, value);
                // Selection acts as a one-shot trigger: the null assignment at the end re-enters
                // this setter and stops here, so no item stays selected.
                if (value == null || selectedServiceCall == null) return;
                willOpenServiceCall?.Invoke(selectedServiceCall);
                // A draft reopens in the create screen with the call itself. Any other call goes
                // to details, with false as the parameter's second value.
                if (selectedServiceCall.IsDraft)
                {
                    navigationService.Navigate<CreateCallViewModel, ServiceCall>(value);
                }
                else
                {
                    navigationService.Navigate<CallDetailsViewModel, CallDetailsParameter>(new CallDetailsParameter(value,
                        false));
                }
                SelectedServiceCall = null;
            }
        }
        public string StatusMessage
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        public IList<ServiceCall> FilteredServiceCalls
        {
            get => filteredServiceCalls;
            set => SetProperty(ref filteredServiceCalls, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public IMvxAsyncCommand RefreshServiceCallsCommand => new MvxAsyncCommand(Refresh);

        public CallListViewModel(IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IExceptionHandler exceptionHandler,
            IServiceCallRepository callRepository,
            IServiceCallMediaRepository mediaRepository,
            IUserRolesRepository userRolesRepository,
            Func<ServiceCall, Task> willOpenServiceCall,
            Func<IList<ServiceCall>, IList<ServiceCall>> filter = null,
            Func<Task> willRefresh = null,
            Func<Task> didRefresh = null)
        {
            this.navigationService = navigationService;
            this.exceptionHandler = exceptionHandler;
            serviceCallRepository = callRepository;
            this.userRolesRepository = userRolesRepository;
            this.mediaRepository = mediaRepository;

            this.willOpenServiceCall = willOpenServiceCall;
            this.willRefresh = willRefresh;
            this.didRefresh = didRefresh;
            this.filter = filter;
            
            mediaUploadedToken = messenger.Subscribe<MediaUploadedMessage>(OnMediaUploaded);
        }

        private void OnMediaUploaded(MediaUploadedMessage message)
        {
            // Only a call in the current filtered list triggers a refresh, so uploads for other
            // calls are ignored.
            var serviceCall = FilteredServiceCalls?.FirstOrDefault(s => s.CallId == message.CallId);
            if (serviceCall != null)
            {
                // The task is not awaited, so the handler returns at once while the refresh runs.
                ForceRefresh().ConfigureAwait(false);
            }
        }

        private async Task ForceRefresh()
        {
            await Refresh().ConfigureAwait(false);
            // After the refresh, every bound property is announced again so views re-read all
            // values.
            await RaiseAllPropertiesChanged().ConfigureAwait(false);
        }

        private async Task RefreshServiceCalls()
        {
            // If the remote refresh throws, neither media cleanup runs. The second cleanup
            // compares against the freshly stored calls.
            await serviceCallRepository.Refresh();
            serviceCallRepository.DeleteMediaOfClosedServiceCalls();
            mediaRepository.DeleteMediaOfNonExistingServiceCalls(serviceCallRepository.GetStored());
        }

        public async Task Refresh()
        {
            // The permission is checked again on every refresh. Without it, the method returns
            // before IsRefreshing changes and before any fetch, and only the message is replaced.
            IsReadCasesEnabled = userRolesRepository.ReadCasesEnabled();
            if (!IsReadCasesEnabled)
            {
                StatusMessage = AppResources.txt_calls_overview_no_permission;
                return;
            }
            IsRefreshing = true;
            // Clearing the selection goes through the setter's null branch, so it opens no page.
            SelectedServiceCall = null;
            willRefresh?.Invoke();
            // The returned flag decides whether the list reloads. On failure the previous
            // FilteredServiceCalls stay, but IsRefreshing is still reset and didRefresh still
            // runs.
            var success = await exceptionHandler.HandleFunction(RefreshServiceCalls);
            if (success)
            {
                didFetch = true;
                Reload();
            }

            IsRefreshing = false;
            didRefresh?.Invoke();
        }

        public void Reload()
        {
            // Reads local storage only, so it needs no network call. The filter gets the full
            // stored list and returns the part to show.
            FilteredServiceCalls = filter != null ? filter(serviceCallRepository.GetStored()) : serviceCallRepository.GetStored();
            var hasData = FilteredServiceCalls.Any();
            // With an empty store before any fetch, StatusMessage keeps its earlier value. After a
            // fetch, an empty list shows the no-calls text and a non-empty list sets it to null.
            if (didFetch || hasData)
            {
                StatusMessage = hasData ? null : AppResources.txt_no_service_calls_available;
            }
        }
    }
}
