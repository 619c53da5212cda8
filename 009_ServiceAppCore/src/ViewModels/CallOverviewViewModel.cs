/*
 * Shows the service-call tab: a list of calls held by a child CallListViewModel, filtered by call
 * state and by machine or software, plus entry points to create, scan, settings and call details.
 * The child list is handed four callbacks at construction, among them FilterServiceCalls and
 * DidRefresh, so filtering and machine-list rebuilding stay here. The refreshServiceCalls flag is
 * cleared before each navigation away, so the next Refresh re-filters without refetching and then
 * sets it back. A call id from Prepare or from an OpenCallMessage waits in callIdToOpen until a
 * Refresh on the selected tab opens it.
 */
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.Infrastructure.Messages;
using MvvmCross.Commands;
using Xamarin.Forms;
using ServiceApp.Core.Models;
using Xamarin.Essentials;
using System.Web;
using ServiceApp.Core.ViewModels.Components;
using ServiceApp.Core.ViewModels.Settings;
using ServiceApp.Core.Models.Attributes;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.DependencyService;
using MvvmCross;
using ServiceApp.Core.Resources;
using ServiceApp.Core.Models.Enums;
using AnalyticsConstants = ServiceApp.Core.Models.AnalyticsConstants;
using ServiceApp.Core.ViewModels.CustomerInfo;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using ServiceApp.Core.Helper;

namespace ServiceApp.Core.ViewModels
{
    [ClearNavigationStack]
    public class CallOverviewViewModel : CustomerInfoBaseViewModel, ITabbedPage
    {
        private readonly IBadgeCountService badgeCountService;
        private readonly IServiceCallRepository serviceCallRepo;
        private readonly IUserSettingsService userSettingsService;
        private readonly IUpdateInfoService updateInfoService;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IProductRepository productRepository;
        private readonly IAnalyticsService analyticsService;
        private readonly IMediaCapture mediaCapture;
        private readonly IUserRolesRepository userRolesRepository;
        /// <summary>
        /// Held so the OpenCallMessage subscription stays active while this view model lives.
        /// </summary>
        private readonly MvxSubscriptionToken openCallToken;

        /// <summary>
        /// When false, the next Refresh skips refetching the call list; Refresh sets it back to
        /// true afterwards.
        /// </summary>
        private bool refreshServiceCalls = true;
        private bool isCreateCaseEnabled = true;

        public CallListViewModel CallListViewModel { get; }
        public IMvxAsyncCommand AddNewServiceCallCommand => new MvxAsyncCommand(AddNewServiceCall, null, true);
        public IMvxAsyncCommand OpenScannerCommand => new MvxAsyncCommand(OpenScanPage, null, true);
        public IMvxAsyncCommand<string> OpenSettingsCommand => new MvxAsyncCommand<string>(OpenSettingsPage);

        /// <summary>
        /// Calls the child list's Refresh directly, so unlike Refresh below it runs even when the
        /// tab is not selected and does not reapply flags, badge or a pending call.
        /// </summary>
        public IMvxAsyncCommand RefreshServiceCallsCommand => new MvxAsyncCommand(CallListViewModel.Refresh);

        private string callIdToOpen;

        private bool isStatusFilterOpen;
        public bool IsStatusFilterOpen
        {
            get => isStatusFilterOpen;
            set => SetProperty(ref isStatusFilterOpen, value);
        }

        public IMvxCommand OpenStatusFilterCommand => new MvxCommand(OpenStatusFilter);
        public IMvxCommand OpenMachineFilterCommand => new MvxCommand(OpenMachineFilter);

        private bool isMachineFilterOpen;
        public bool IsMachineFilterOpen
        {
            get => isMachineFilterOpen;
            set => SetProperty(ref isMachineFilterOpen, value );
        }

        public bool IsCreateCaseEnabled
        {
            get => isCreateCaseEnabled;
            set => SetProperty(ref isCreateCaseEnabled, value);
        }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // CurrentIcon depends on isSelected, so its change is raised only when the
                // selection really changed.
                if (SetProperty(ref isSelected, value))
                {
                    RaisePropertyChanged(() => CurrentIcon);
                }
            }
        }

        public string CurrentIcon => isSelected ? "TabCallSelected" : "TabCall";

        private bool isMachineSelectionActive;
        public bool IsMachineSelectionActive
        {
            get => isMachineSelectionActive;
            set => SetProperty(ref isMachineSelectionActive, value);
        }

        private bool showMachineFilter;
        public bool ShowMachineFilter
        {
            get => showMachineFilter;
            set => SetProperty(ref showMachineFilter, value);
        }

        /// <summary>
        /// Each item pairs a state enum with the predicate FilterServiceCalls applies for it.
        /// </summary>
        public IList<KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>> FilterItems { get; private set; }

        private KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> selectedFilter;

        public KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // Reload is passed to SetProperty so the list is filtered again when the value
                // changes; IsStateFilterActive is derived from this value and is raised by hand.
                if (SetProperty(ref selectedFilter, value, CallListViewModel.Reload))
                {
                    RaisePropertyChanged(nameof(IsStateFilterActive));
                }
            }
        }

        public bool IsStateFilterActive => SelectedFilter.Key != CallStateFilterEnum.All;

        private IList<string> machineItems;
        public IList<string> MachineItems
        {
            get => machineItems;
            set => SetProperty(ref machineItems, value);
        }

        private string selectedMachine;
        public string SelectedMachine
        {
            get => selectedMachine;
            set
            {
                // As with SelectedFilter, the list is reloaded and the derived
                // IsMachineFilterActive is raised only on a real change.
                if (SetProperty(ref selectedMachine, value, CallListViewModel.Reload))
                {
                    RaisePropertyChanged(nameof(IsMachineFilterActive));
                }
            }
        }

        /// <summary>
        /// False for null and for the "all machines" entry; the "all software" entry counts as
        /// active.
        /// </summary>
        public bool IsMachineFilterActive => SelectedMachine != null && SelectedMachine != AppResources.txt_machine_filter_all;

        public CallOverviewViewModel(
            ILoggerFactory loggerFactory,
            IBadgeCountService badgeCountService,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IUserDialogs userDialogs,
            ICustomerInfoService customerInfoService,
            IExceptionHandler exceptionHandler,
            IServiceCallRepository serviceCallRepo,
            IServiceCallMediaRepository serviceCallMediaRepo,
            IUserSettingsService userSettingsService,
            IUpdateInfoService updateInfoService,
            IMachineSelectionRepository machineSelectionRepo,
            IProductRepository productRepository,
            ILauncherService launcherService,
            IAnalyticsService analyticsService,
            IMediaCapture mediaCapture,
            IUserRolesRepository userRolesRepository) : base(loggerFactory, navigationService, customerInfoService, exceptionHandler, userDialogs, launcherService)
        {
            this.badgeCountService = badgeCountService;
            this.serviceCallRepo = serviceCallRepo;
            this.userSettingsService = userSettingsService;
            this.updateInfoService = updateInfoService;
            this.machineSelectionRepo = machineSelectionRepo;
            this.productRepository = productRepository;
            this.analyticsService = analyticsService;
            this.mediaCapture = mediaCapture;
            this.userRolesRepository = userRolesRepository;
            // The callbacks let the child list report a call being opened, delegate filtering and
            // report a finished refresh back to this view model.
            CallListViewModel = new CallListViewModel(navigationService, messenger, exceptionHandler, serviceCallRepo, serviceCallMediaRepo, userRolesRepository, WillOpenServiceCall, FilterServiceCalls, CheckForCustomerInfo, DidRefresh);
            openCallToken = messenger.Subscribe<OpenCallMessage>(ReceivedOpenCallMessage);
        }

        void ReceivedOpenCallMessage(OpenCallMessage message)
        {
            // A repeated message for the call already waiting is ignored, so the same call is not
            // refreshed and opened twice.
            if (callIdToOpen != null && message.CallId == callIdToOpen)
            {
                return;
            }

            callIdToOpen = message.CallId;
            // Not awaited; the refresh runs on its own and opens the call through TryOpenCallId if
            // the tab is selected.
            Refresh().ConfigureAwait(false);
        }

        Task DidRefresh()
        {
            // Rebuilds the machine list after the child list refreshes, keeping the current
            // selection when it still exists.
            InitializeMachineFilter(SelectedMachine);
            return Task.CompletedTask;
        }

        public void LogPageTransition()
        {
            analyticsService.LogScreen(this);
        }

        public override void Prepare(CustomerInfoParameter infoParameter)
        {
            callIdToOpen = infoParameter.CallIdToOpen;
            // Both initializers write backing fields or run before the view binds; with both
            // machine flags still false at their defaults, InitializeMachineFilter returns at once
            // and the items are first built in Refresh.
            InitializeStatusFilter();
            InitializeMachineFilter();
        }

        public override async void ViewAppeared()
        {
            await Refresh();
            await CheckForUpdateInfo();
        }

        public async Task Refresh()
        {
            // A tab that is not shown does nothing; a pending callIdToOpen stays stored until a
            // later Refresh while selected.
            if (!IsSelected)
            {
                return;
            }

            if (refreshServiceCalls)
            {
                await CallListViewModel.Refresh();
            }

            // The flags are read before InitializeMachineFilter so the machine list and its "all
            // software" entry match the current settings, and Reload then applies the updated
            // filters.
            IsCreateCaseEnabled = userRolesRepository.CreateCasesEnabled();
            IsMachineSelectionActive = machineSelectionRepo.IsMachineSelectionEnabled;
            ShowMachineFilter = IsMachineFilterEnabled();
            InitializeMachineFilter(SelectedMachine);
            CallListViewModel.Reload();
            badgeCountService.SetBadge(serviceCallRepo.GetNumberOfUnreadMessages());
            refreshServiceCalls = true;
            // Runs last, after the list and filters are current, so the call can be found among
            // the filtered calls.
            await TryOpenCallId();
        }

        async Task CheckForUpdateInfo()
        {
            // Only the first start after an update is handled, and not at all when the service
            // says to ignore it.
            if (updateInfoService.IgnoreUpdateInfo() || !updateInfoService.IsFirstStartAfterUpdate())
            {
                return;
            }

            var url = await updateInfoService.GetUrlIfAccessible("url_mytrumpf_app_info_update");

            if (!string.IsNullOrEmpty(url))
            {
                // The page is shown only when a non-empty URL came back.
                await NavigationService.Navigate<UpdateInfoViewModel,string>(url);
            }

            // Marked as checked even when no URL was found, so the check is not repeated on later
            // appearances.
            updateInfoService.MarkAppVersionAsChecked();
        }

        Task WillOpenServiceCall(ServiceCall call)
        {
            // Keeps the list from being refetched when the user returns from the opened call.
            refreshServiceCalls = false;
            return Task.CompletedTask;
        }

        void OpenStatusFilter()
        {
            IsStatusFilterOpen = true;
        }

        void OpenMachineFilter()
        {
            IsMachineFilterOpen = true;
        }

        async Task AddNewServiceCall()
        {
            if (!IsCreateCaseEnabled)
            {
                await UserDialogs.AlertAsync(AppResources.alert_call_create_no_permission, AppResources.alert_call_create_no_permission_title, AppResources.alert_option_ok);
                return;
            }

            // The new call starts with an empty User so the create page has an object to fill.
            var newServiceCall = new ServiceCall { User = new User() };
            refreshServiceCalls = false;
            await NavigationService.Navigate<CreateCallViewModel, ServiceCall>(newServiceCall);
        }

        async Task OpenScanPage()
        {
            if (!IsCreateCaseEnabled)
            {
                await UserDialogs.AlertAsync(AppResources.alert_call_create_no_permission, AppResources.alert_call_create_no_permission_title, AppResources.alert_option_ok);
                return;
            }

            analyticsService.LogEvent(AnalyticsConstants.Events.CallOverview.OpenScanner);

            if (!mediaCapture.HasCamera())
            {
                await UserDialogs.AlertAsync(AppResources.alert_no_camera_description, AppResources.alert_info_title, AppResources.alert_option_ok);
                return;
            }

            // An explicit camera permission request is made only on iOS; on other platforms the
            // scan page opens once a camera is present.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                var cameraPermissionResult = await PermissionHelper.CheckAndRequestCameraPermission();
                if (cameraPermissionResult != PermissionStatus.Granted)
                {
                    await UserDialogs.AlertAsync(AppResources.alert_info_missing_camera_permission, AppResources.alert_info_title, AppResources.alert_option_ok);
                    return;
                }
            }
            refreshServiceCalls = false;
            await NavigationService.Navigate<ScanViewModel>();
        }

        async Task OpenSettingsPage(string subPage)
        {
            // Only the exact "MachineSelection" opens machine selection; any other value, null
            // included, opens the general settings.
            var initViewModelType = string.Equals(subPage, "MachineSelection")
                                ? typeof(MachineSelectionViewModel)
                                : typeof(SettingsViewModel);
            refreshServiceCalls = false;
            await NavigationService.Navigate(initViewModelType);
        }

        void ResetFilters()
        {
            // Backing fields are set directly, so no property-changed events are raised here; only
            // the list is reloaded with the state filter set to All and no machine chosen.
            selectedMachine = null;
            selectedFilter = CallStateFilter.All;
            CallListViewModel.Reload();
        }

        void InitializeStatusFilter()
        {
            FilterItems = CallStateFilter.OrderedFilterItems;
            selectedFilter = FilterItems.First();
        }

        void InitializeMachineFilter(string bufferSelectedMachine = null)
        {
            // Nothing is built when neither the machine filter nor machine selection is on.
            if (!ShowMachineFilter && !IsMachineSelectionActive)
            {
                return;
            }

            IList<string> machineFilterItems = productRepository.GetStoredProductNumbers(IsMachineSelectionActive);

            // Example: selection inactive and stored numbers A and B give [all machines, all
            // software, A, B]; with selection active the list is [all machines, A, B].
            List<string> viewModelMachineItems = new List<string> { AppResources.txt_machine_filter_all };
            if (!IsMachineSelectionActive)
            {
                viewModelMachineItems.Add(AppResources.txt_software_filter_all);
            }
            viewModelMachineItems.AddRange(machineFilterItems);

            MachineItems = viewModelMachineItems;
            // The earlier choice survives only if it is still listed; otherwise the first entry,
            // "all machines", is chosen, which reloads the list if it changed.
            SelectedMachine = viewModelMachineItems.Contains(bufferSelectedMachine) ? bufferSelectedMachine : viewModelMachineItems.First();
        }

        bool IsMachineFilterEnabled()
        {
            // The stored setting is negative, so the filter is shown unless
            // MachineFilterIsDisabled is true.
            return userSettingsService.Get<bool>("MachineFilterIsDisabled") == false;
        }

        IList<ServiceCall> FilterServiceCalls(IList<ServiceCall> serviceCalls)
        {
            // AsEnumerable returns its source unchanged, so a null list stays null here and yields
            // an empty result.
            var filteredServiceCalls = serviceCalls.AsEnumerable();
            if (filteredServiceCalls == null)
            {
                return new List<ServiceCall>();
            }

            if (SelectedFilter.Key != CallStateFilterEnum.All)
            {
                var state = SelectedFilter.Value;
                filteredServiceCalls = filteredServiceCalls.Where(state);
            }

            if (IsMachineSelectionActive && machineItems != null)
            {
                // With machine selection active, only calls whose product number is among
                // machineItems remain, so calls with no affected product are dropped.
                filteredServiceCalls = filteredServiceCalls.Where(s => machineItems.Contains(s.AffectedProduct?.ProductNumber));
            }

            // The filters combine, each narrowing the last; a specific machine keeps only calls
            // with that exact product number.
            if (ShowMachineFilter && SelectedMachine != null && SelectedMachine != AppResources.txt_machine_filter_all && SelectedMachine != AppResources.txt_software_filter_all)
            {
                filteredServiceCalls = filteredServiceCalls.Where(s => s.AffectedProduct?.ProductNumber == SelectedMachine);
            }

            if (ShowMachineFilter && SelectedMachine != null && AppResources.txt_software_filter_all.Equals(SelectedMachine))
            {
                // The "all software" entry keeps only software service calls, on top of the state
                // filter.
                filteredServiceCalls = filteredServiceCalls.Where(s => s.IsSoftwareServiceCall);
            }

            return filteredServiceCalls.ToList();
        }

        async Task TryOpenCallId()
        {
            string callId = callIdToOpen;
            if (string.IsNullOrEmpty(callId))
            {
                return;
            }

            // Filters are cleared first so a state or machine filter cannot hide the requested
            // call from FilteredServiceCalls.
            ResetFilters();
            ServiceCall callToOpen = CallListViewModel.FilteredServiceCalls?.FirstOrDefault(s => s.CallId == callId);
            if (callToOpen != null)
            {
                var parameter = new CallDetailsParameter(callToOpen, false);
                await NavigationService.Navigate<CallDetailsViewModel, CallDetailsParameter>(parameter);
            }
            // Cleared whether or not the call was found, so each requested id is attempted once.
            callIdToOpen = null;
        }
    }
}
