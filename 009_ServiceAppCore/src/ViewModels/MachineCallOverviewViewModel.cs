/*
 * Lists the service calls of one machine, with a status filter. It builds a CallListViewModel and
 * hands it two callbacks. WillOpenServiceCall marks that a call is being opened.
 * FilterServiceCalls narrows a call list by the selected status and machine. Changing
 * SelectedFilter or SelectedMachine triggers CallListViewModel.Reload, and ViewAppeared refreshes
 * the list unless the page is reappearing after a call was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;

namespace ServiceApp.Core.ViewModels
{
    public class MachineCallOverviewViewModel : MvxNavigationViewModel<Product>
    {
        /// <summary>
        /// This is set when a call is opened and cleared on the next ViewAppeared, so coming back
        /// from that call skips exactly one refresh.
        /// </summary>
        private bool openedServiceCall;

        public CallListViewModel CallListViewModel { get; }

        public IList<KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>> FilterItems { get; private set; }

        private KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> selectedFilter;
        public KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> SelectedFilter
        {
            get => selectedFilter;
            set
            {
                // Reload runs as the change callback only when the value really changed.
                // IsFilterActive is raised at the same time because it is derived from
                // SelectedFilter.
                if (SetProperty(ref selectedFilter, value, CallListViewModel.Reload))
                {
                    RaisePropertyChanged(nameof(IsFilterActive));
                }
            }
        }

        private string selectedMachine;
        public string SelectedMachine
        {
            get => selectedMachine;
            set => SetProperty(ref selectedMachine, value, CallListViewModel.Reload);
        }

        public IMvxCommand OpenStatusFilterCommand => new MvxCommand(OpenStatusFilter);

        private bool isStatusFilterOpen;
        public bool IsStatusFilterOpen
        {
            get => isStatusFilterOpen;
            set => SetProperty(ref isStatusFilterOpen, value);
        }

        public bool IsFilterActive => SelectedFilter.Key != CallStateFilterEnum.All;

        public MachineCallOverviewViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IExceptionHandler exceptionHandler,
            IServiceCallRepository serviceCallRepo,
            IServiceCallMediaRepository serviceCallMediaRepo,
            IUserRolesRepository userRolesRepository
            ) : base(loggerFactory, navigationService)
        {
            // Both callbacks are methods of this instance, so the list reads this view model's
            // current filter and machine.
            CallListViewModel = new CallListViewModel(navigationService, messenger, exceptionHandler, serviceCallRepo, serviceCallMediaRepo, userRolesRepository, WillOpenServiceCall, FilterServiceCalls);
        }

        public override void Prepare(Product parameter)
        {
            // The machine is set before the filter list exists, so any reload triggered here still
            // sees the default SelectedFilter.
            SelectedMachine = parameter.ProductNumber;
            InitializeStatusFilter();
        }

        private Task WillOpenServiceCall(ServiceCall call)
        {
            openedServiceCall = true;
            return Task.CompletedTask;
        }

        public override async void ViewAppeared()
        {
            if (!openedServiceCall)
            {
                await CallListViewModel.Refresh();
            }

            openedServiceCall = false;
        }

        private void OpenStatusFilter()
        {
            IsStatusFilterOpen = true;
        }

        private void InitializeStatusFilter()
        {
            FilterItems = CallStateFilter.OrderedFilterItems;
            // This assigns the backing field directly, so no Reload or change notification fires.
            // The first ordered item becomes the initial selection.
            selectedFilter = FilterItems.First();
        }

        /// <summary>
        /// Steps run in this order: null checks, then the status filter unless it is All, then the
        /// machine filter unless SelectedMachine is one of the two "all" labels. Example: with
        /// status All and machine "1234", only calls whose AffectedProduct.ProductNumber is "1234"
        /// remain, and calls with no AffectedProduct are dropped.
        /// </summary>
        private IList<ServiceCall> FilterServiceCalls(IList<ServiceCall> serviceCalls)
        {
            // AsEnumerable returns its source unchanged, so a null list stays null and is caught
            // by the check below.
            var filteredServiceCalls = serviceCalls.AsEnumerable();
            if (filteredServiceCalls == null || SelectedMachine == null)
            {
                return new List<ServiceCall>();
            }

            if (SelectedFilter.Key != CallStateFilterEnum.All)
            {
                var filterFunc = SelectedFilter.Value;
                filteredServiceCalls = filteredServiceCalls.Where(filterFunc);
            }

            if (SelectedMachine != AppResources.txt_machine_filter_all &&
                SelectedMachine != AppResources.txt_software_filter_all)
            {
                filteredServiceCalls = filteredServiceCalls.Where(s => s.AffectedProduct?.ProductNumber == SelectedMachine);
            }

            return filteredServiceCalls.ToList();
        }
    }
}
