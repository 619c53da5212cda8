/*
 * Shows the user's machines grouped by technology, narrowed by an optional technology picker and
 * an optional location picker. When the view appears and this tab is selected, Refresh loads
 * products through the repository, rebuilds the filtered groups, then rebuilds both picker lists
 * and resets any selection that is no longer among them. Each changed picker selection reruns
 * FilterMachines through SetProperty's callback, so the list tracks the pickers. Selecting a
 * machine opens its details and clears shouldRefresh, so coming back from that page does not
 * reload the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ServiceApp.Core.Extensions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;

namespace ServiceApp.Core.ViewModels
{
    public class MachineOverviewViewModel : MvvmCross.ViewModels.MvxNavigationViewModel, ITabbedPage
    {
        readonly IExceptionHandler exceptionHandler;
        readonly IProductRepository productRepository;
        readonly IMachineSelectionRepository selectionRepository;
        readonly IAnalyticsService analyticsService;
        readonly IServiceCallRepository serviceCallRepo;
        IMvxAsyncCommand<Product> selectMachineCommand;

        public IMvxAsyncCommand<Product> SelectMachineCommand
        {
            // Built once and cached, so every binding read gets the same command; the other
            // commands here are created anew on each get.
            get => selectMachineCommand ?? (selectMachineCommand = new MvxAsyncCommand<Product>(SelectMachine));
        }
        public IMvxAsyncCommand RefreshMachinesCommand => new MvxAsyncCommand(Refresh);

        public IMvxCommand OpenTechnologyFilterCommand => new MvxCommand(OpenTechnologyFilter);
        public IMvxCommand OpenLocationFilterCommand => new MvxCommand(OpenLocationFilter);

        private bool isTechnologFilterOpen;
        private bool isLocationFilterOpen;
        private bool isMachineFilterOpen;

        public bool IsTechnologyFilterOpen
        {
            get { return isTechnologFilterOpen; }
            set { SetProperty(ref isTechnologFilterOpen, value); }
        }

        public bool IsLocationFilterOpen
        {
            get { return isLocationFilterOpen; }
            set { SetProperty(ref isLocationFilterOpen, value); }
        }

        public bool IsMachineFilterOpen
        {
            get => isMachineFilterOpen;
            set => SetProperty(ref isMachineFilterOpen, value);
        }

        /// <summary>
        /// Holds groups that have already passed both filters and been sorted by title;
        /// FilterMachines replaces the whole list rather than changing it in place.
        /// </summary>
        IList<MachineGroup> filteredMachines;

        public IList<MachineGroup> FilteredMachines
        {
            get { return filteredMachines; }
            set { SetProperty(ref filteredMachines, value); }
        }

        /// <summary>
        /// Picker entries that pair a technology with its display label; the entry with a null key
        /// means all technologies.
        /// </summary>
        IList<KeyValuePair<ProductTechnology?, string>> technologyItems;

        public IList<System.Collections.Generic.KeyValuePair<ProductTechnology?, string>> TechnologyItems
        {
            get { return technologyItems; }
            set { SetProperty(ref technologyItems, value); }
        }

        KeyValuePair<ProductTechnology?, string> selectedTechnology;

        public KeyValuePair<ProductTechnology?, string> SelectedTechnology
        {
            get { return selectedTechnology; }
            set
            {
                // SetProperty calls FilterMachines only when the value really changes, and only
                // then is IsTechnologyFilterActive raised.
                if (SetProperty(ref selectedTechnology, value, FilterMachines))
                {
                    RaisePropertyChanged(nameof(IsTechnologyFilterActive));
                }
            }
        }

        public bool IsTechnologyFilterActive
        {
            // The null-keyed entry is the all-technologies item that FetchTechnologies puts first,
            // so only a concrete technology counts as an active filter.
            get => SelectedTechnology.Key != null;
        }

        /// <summary>
        /// Picker entries that pair a location name with its label; the null key stands for all
        /// locations.
        /// </summary>
        IList<KeyValuePair<string, string>> locationItems;

        public IList<KeyValuePair<string, string>> LocationItems
        {
            get { return locationItems; }
            set { SetProperty(ref locationItems, value); }
        }

        KeyValuePair<string, string> selectedLocation;

        public KeyValuePair<string, string> SelectedLocation
        {
            get { return selectedLocation; }
            set
            {
                // As with technology, the list is re-filtered only on a real change, and the
                // active flag is raised afterwards.
                if (SetProperty(ref selectedLocation, value, FilterMachines))
                {
                    RaisePropertyChanged(nameof(IsLocationFilterActive));
                }
            }
        }

        public bool IsLocationFilterActive
        {
            get => SelectedLocation.Key != null;
        }

        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // CurrentIcon is derived from isSelected, so it is raised only when the tab
                // selection changes.
                if (SetProperty(ref isSelected, value))
                {
                    RaisePropertyChanged(nameof(CurrentIcon));
                }
            }
        }

        public string CurrentIcon
        {
            get
            {
                return isSelected ? "TabMachineSelected" : "TabMachine";
            }
        }

        private bool isRefreshing;

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        public IMvxAsyncCommand OpenSettingsCommand => new MvxAsyncCommand(OpenSettingsPage);

        public MachineOverviewViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, IExceptionHandler exceptionHandler, IProductRepository productRepository, IServiceCallRepository serviceCallRepo, IMachineSelectionRepository selectionRepository, IAnalyticsService analyticsService) : base(logFactory, navigationService)
        {
            this.exceptionHandler = exceptionHandler;
            this.productRepository = productRepository;
            this.serviceCallRepo = serviceCallRepo;
            this.selectionRepository = selectionRepository;
            this.analyticsService = analyticsService;
        }

        /// <summary>
        /// Used in View to call LogScreen to communicate with AnalyticsService.
        /// </summary>
        public void LogPageTransition()
        {
            analyticsService.LogScreen(this);
        }

        Task OpenSettingsPage()
        {
            return NavigationService.Navigate<SettingsViewModel>();
        }

        /// <summary>
        /// Starts true so the first appearance loads data; SelectMachine sets it to false and
        /// Refresh sets it back to true.
        /// </summary>
        private bool shouldRefresh = true;

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (shouldRefresh)
            {
                // Refresh is started without being awaited, so ViewAppeared returns before loading
                // ends; IsRefreshing reports progress to the view.
                Refresh().ConfigureAwait(false);
            }
        }

        void OpenTechnologyFilter()
        {
            IsTechnologyFilterOpen = true;
        }

        void OpenLocationFilter()
        {
            IsLocationFilterOpen = true;
        }

        Task SelectMachine(Product machine)
        {
            shouldRefresh = false;
            // The tapped product is handed to the details page as its navigation parameter.
            return NavigationService.Navigate<MachineDetailsViewModel, Product>(machine);
        }

        /// <summary>
        /// Passes the machine-selection flag so the repository works on the same product set that
        /// FilterMachines later reads with GetStoredProducts.
        /// </summary>
        Task RefreshMachines()
            => productRepository.RefreshProductsIfEmpty(selectionRepository.IsMachineSelectionEnabled);

        public async Task Refresh()
        {
            // Only the visible tab refreshes; otherwise the list and pickers keep their current
            // contents.
            if (!IsSelected) return;

            IsRefreshing = true;
            shouldRefresh = true;

            // The load runs through exceptionHandler, and the list is then filtered from whatever
            // products are stored, using the selections as they stand before the pickers are
            // rebuilt.
            await exceptionHandler.HandleFunction(RefreshMachines);
            FilterMachines();

            LocationItems = FetchLocations();
            TechnologyItems = FetchTechnologies();

            // On the first run selectedTechnology is the default pair (null key, null label),
            // which differs from the all-technologies entry because that entry has a label, so
            // Contains fails and the first entry is chosen. A technology that no longer appears
            // among products falls back the same way. Either reset reruns FilterMachines.
            if ((SelectedTechnology.Key == ProductTechnology.Undefined) || !TechnologyItems.Contains(SelectedTechnology))
            {
                SelectedTechnology = TechnologyItems.First();
            }

            // A null key always resets to the first entry, the all-locations item; when that item
            // is already selected, SetProperty sees no change and no extra filtering runs.
            if (SelectedLocation.Key == null || !LocationItems.Contains(selectedLocation))
            {
                SelectedLocation = LocationItems.First();
            }

            // Force view to update pickers
            await RaisePropertyChanged(nameof(SelectedLocation));
            await RaisePropertyChanged(nameof(SelectedTechnology));

            // Cleared only after both pickers have been re-raised.
            IsRefreshing = false;
        }

        void FilterMachines()
        {
            IEnumerable<MachineGroup> machines = null;

            // Groups stored products by Technology and sets each product's ActiveCallCount from
            // the service call repository. ToList fixes the outer group list, so the filters below
            // do not query the repository again.
            machines = productRepository
                .GetStoredProducts(selectionRepository.IsMachineSelectionEnabled)
                .GroupBy(p => p.Technology)
                .Select(g => new MachineGroup(g.Key, g.Select(p =>
                {
                    p.ActiveCallCount = serviceCallRepo.GetNumberOfActiveCallsForProduct(p);
                    return p;
                })))
                .ToList()
                .AsEnumerable();

            // technology filter
            if (SelectedTechnology.Key != null)
            {
                // The lambda reads SelectedTechnology when the query is enumerated by the final
                // ToList, not at this point.
                machines = machines.Where(g => g.Technology == SelectedTechnology.Key);

            }

            // location filter
            if (SelectedLocation.Key != null)
            {
                // Rebuilds each group with only the machines at the selected location and drops
                // groups left empty. For example, groups A{x at L1, y at L2} and B{z at L2} with
                // L1 selected give just A{x}.
                machines = machines.Select(g => new MachineGroup(g.Technology, g.Where(m => m.Location == SelectedLocation.Key))).Where(g => g.Count > 0);
            }

            FilteredMachines = machines.OrderBy(g => g.Title).ToList();
        }

        IList<KeyValuePair<string, string>> FetchLocations()
        {
            // The null entry heads the list as "all locations"; null or empty names from the
            // repository are removed so none can be mistaken for it.
            var locations = new[]{ (string)null } // default value is "all locations"
                .Concat(productRepository.GetLocations().Where((loc) => !string.IsNullOrEmpty(loc)));

            // MapLocation gives only the null key the localized all-locations text; real names are
            // shown unchanged.
            return locations.Select(s => System.Collections.Generic.KeyValuePair.Create(s, MapLocation(s))).ToList();
        }

        IList<KeyValuePair<ProductTechnology?, string>> FetchTechnologies()
        {
            // Each technology becomes a nullable key with its localized title, and the list is
            // sorted by that title, so the order follows the current language.
            var technologies = productRepository.GetTechnologies()
                .OfType<ProductTechnology?>()
                .Select((ProductTechnology? tech) => System.Collections.Generic.KeyValuePair.Create(tech, tech.Value.LocalizeTitle()))
                .OrderBy((t) => t.Value)
                .ToList();

            // Inserted after sorting so it stays first whatever its label; Refresh relies on this
            // when it falls back to First().
            technologies.Insert(0, System.Collections.Generic.KeyValuePair.Create(default(ProductTechnology?), AppResources.label_machineselection_all_technologies));

            return technologies;
        }

        static string MapLocation(string location) => location ?? AppResources.label_machineselection_all_locations;
    }
}
