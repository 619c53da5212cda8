/*
 * Lets the user choose which machines (products) belong to their machine selection, filtered by
 * location and technology, and saves that choice through the machine selection repository.
 * Initialize loads products, reads the stored mode flag and machine numbers, builds both filter
 * lists and selects their "all" entries, which builds AvailableProducts. Each filter change runs
 * FillProductSelection. It first merges the visible checkbox states into SelectedMachines through
 * UpdateSelection and then rebuilds the visible list, so ticks on products hidden by a filter are
 * kept. StoreSettings saves the mode flag and, while the mode is on, the merged machine numbers.
 */
namespace ServiceApp.Core.ViewModels.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using ServiceApp.Core.Extensions;
    using ServiceApp.Core.Interfaces;
    using ServiceApp.Core.Models;
    using ServiceApp.Core.Models.Enums;
    using ServiceApp.Core.Resources;

    public class MachineSelectionViewModel : MvxViewModel
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IProductRepository productRepo;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IUserDialogs userDialogs;
        /// <summary>
        /// Products shown for the current filters, each paired with its checkbox state; null until
        /// the first filter change builds it.
        /// </summary>
        private IList<MachineSelection> availableProducts;
        /// <summary>
        /// Product numbers chosen across all filters, including numbers whose products the current
        /// filters hide.
        /// </summary>
        private IList<string> selectedMachines;
        private bool isRefreshing;
        private bool isModeEnabled;
        private KeyValuePair<ProductTechnology?, string> selectedTechnology;
        private KeyValuePair<string, string> selectedLocation;

        public IMvxAsyncCommand StoreSettingsCommand =>
            new MvxAsyncCommand(this.StoreSettings);

        /// <summary>
        /// An empty list counts as all selected, because All returns true when there are no
        /// elements; a null list gives false.
        /// </summary>
        public bool AreAllSelected =>
            this.AvailableProducts?.All(selection => selection.IsSelected) == true;

        public IList<MachineSelection> AvailableProducts
        {
            get => availableProducts;
            set
            {
                this.SetProperty(ref availableProducts, value);
            }
        }

        public IList<string> SelectedMachines
        {
            get => this.selectedMachines;
            set => this.SetProperty(ref this.selectedMachines, value);
        }

        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set => this.SetProperty(ref this.isRefreshing, value);
        }

        public bool IsModeEnabled
        {
            get => this.isModeEnabled;
            set => this.SetProperty(ref this.isModeEnabled, value);
        }

        public IList<KeyValuePair<ProductTechnology?, string>> Technologies { get; private set; }

        public KeyValuePair<ProductTechnology?, string> SelectedTechnology
        {
            get => selectedTechnology;
            set
            {
                // This SetProperty overload runs FillProductSelection only when the value really
                // changed, and its bool result gates the extra notification for the filter flag.
                if (this.SetProperty(
                    ref selectedTechnology,
                    value,
                    this.FillProductSelection))
                {
                    this.RaisePropertyChanged(nameof(this.IsTechnologyFilterActive));
                }
            }
        }

        public IList<KeyValuePair<string, string>> Locations { get; private set; }

        public KeyValuePair<string, string> SelectedLocation
        {
            get => selectedLocation;
            set
            {
                // Same pattern as SelectedTechnology: a real change rebuilds the list and then
                // refreshes IsLocationFilterActive.
                if (this.SetProperty(
                    ref selectedLocation,
                    value,
                    this.FillProductSelection))
                {
                    this.RaisePropertyChanged(nameof(this.IsLocationFilterActive));
                }
            }
        }

        /// <summary>
        /// A null key marks the "all technologies" entry, so the filter counts as active only for a
        /// real technology.
        /// </summary>
        public bool IsTechnologyFilterActive => this.SelectedTechnology.Key.HasValue;

        /// <summary>
        /// The null-key entry is "all locations", so any non-null key means a location filter is
        /// applied.
        /// </summary>
        public bool IsLocationFilterActive => this.SelectedLocation.Key != null;

        public MachineSelectionViewModel(
            IExceptionHandler exceptionHandler,
            IProductRepository productRepo,
            IMachineSelectionRepository machineSelectionRepo,
            IUserDialogs userDialogs)
        {
            this.exceptionHandler = exceptionHandler;
            this.productRepo = productRepo;
            this.machineSelectionRepo = machineSelectionRepo;
            this.userDialogs = userDialogs;
        }

        public override async Task Initialize()
        {
            // IsRefreshing stays true while products load and both filters are built.
            this.IsRefreshing = true;
            await this.productRepo.RefreshProductsIfEmpty(false);

            this.IsModeEnabled = this.machineSelectionRepo.IsMachineSelectionEnabled;
            // Copied into a new list so later edits here do not change the repository's
            // collection. It is written to the field before the filters are set because the filter
            // setters below already read it.
            this.selectedMachines = new List<string>(this.machineSelectionRepo.MachineSelection);

            // Initializes both filters
            this.Locations = new[] { null as string }
                .Concat(productRepo.GetLocations().Where(loc => !string.IsNullOrEmpty(loc)))
                .Select(s => KeyValuePair.Create(s, MapLocation(s)))
                .ToList();

            // OfType keeps only ProductTechnology values, which drops any null entry, and the list
            // is sorted by localized title. The "all" entry with a null key is inserted after
            // sorting so it always stays first.
            var technologies = productRepo.GetTechnologies()
                .OfType<ProductTechnology>()
                .Select(tech => KeyValuePair.Create(tech as ProductTechnology?, tech.LocalizeTitle()))
                .OrderBy(t => t.Value)
                .ToList();
            technologies.Insert(0, KeyValuePair.Create(default(ProductTechnology?), AppResources.label_machineselection_all_technologies));
            this.Technologies = technologies;

            // Entry 0 is the null-key "all locations" item. Its label differs from the default
            // empty pair, so the setter sees a change and runs FillProductSelection. The
            // technology line below does the same, so the list is built twice here.
            this.SelectedLocation = this.Locations[0];

            this.SelectedTechnology = this.Technologies[0];

            this.IsRefreshing = false;
            await base.Initialize();
        }

        /// <summary>
        /// Maps the null key to the "all locations" label; real locations are shown unchanged.
        /// </summary>
        private static string MapLocation(string location)
        {
            return location ?? AppResources.label_machineselection_all_locations;
        }

        /// <summary>
        /// Applies the location filter first and then the technology filter. With both set, it
        /// keeps the location list intersected with the technology list, in location-list order,
        /// using Product's equality. With neither set, all stored products are shown. A product is
        /// ticked if it was ticked in the previous visible list or its number is in
        /// SelectedMachines.
        /// </summary>
        private void FillProductSelection()
        {
            // This must run before AvailableProducts is replaced, so the old checkbox states reach
            // SelectedMachines first.
            this.UpdateSelection();
            IList<Product> filteredProducts = null;

            if (this.SelectedLocation.Key != null)
            {
                filteredProducts = this.productRepo
                    .GetAllProductsByLocation()[this.SelectedLocation.Key]
                    .ToList();
            }
            if (this.SelectedTechnology.Key.HasValue)
            {
                var tempProducts = this.productRepo
                    .GetAllProductsByTechnology()[this.SelectedTechnology.Key.GetValueOrDefault()];
                filteredProducts = filteredProducts == null
                    ? tempProducts.ToList()
                    : filteredProducts.Intersect(tempProducts).ToList();
            }

            if (filteredProducts == null)
            {
                filteredProducts = this.productRepo.GetStoredProducts(false);
            }

            string[] selection = this.SelectedMachines?.ToArray();

            // Example: SelectedMachines holds A and C and the filter now yields C and D; C comes
            // out ticked and D unticked.
            this.AvailableProducts = filteredProducts.Select(
                product => new MachineSelection
                    {
                        Product = product,
                        IsSelected = ProductIsSelected(product) || (selection != null && selection.Contains(product.ProductNumber)),
                    })
                .ToList();
            this.RaisePropertyChanged(nameof(AreAllSelected));
        }

        /// <summary>
        /// Matches by product number against the list about to be replaced, which still holds the
        /// previous filter's items.
        /// </summary>
        private bool ProductIsSelected(Product product)
        {
            return this.AvailableProducts != null && this.AvailableProducts.Any(s => s.Product.ProductNumber == product.ProductNumber && s.IsSelected);
        }

        /// <summary>
        /// The mode flag is written first. The machine list is written only while the mode is on
        /// and a list has been built, after UpdateSelection merges the current ticks. Errors inside
        /// go to the exception handler; the refresh flag is cleared and the toast shown once
        /// HandleFunction returns.
        /// </summary>
        private async Task StoreSettings()
        {
            this.IsRefreshing = true;
            await this.exceptionHandler.HandleFunction(async () =>
            {
                await this.machineSelectionRepo.SetMachineSelectionEnabled(this.IsModeEnabled);

                if (this.IsModeEnabled && this.AvailableProducts != null)
                {
                    this.UpdateSelection();
                    await this.machineSelectionRepo.UpdateMachineSelection(this.SelectedMachines.ToArray());
                }
            });
            this.IsRefreshing = false;
            this.userDialogs.Toast(AppResources.alert_changes_saved);
        }

        /// <summary>
        /// Removes every number now shown from SelectedMachines and adds back the shown ones that
        /// are ticked, so selections hidden by the filters survive. Example: SelectedMachines A, B,
        /// C with B (ticked), C (unticked) and D (ticked) shown gives A, B, D. Does nothing while
        /// the mode is off or before a list exists.
        /// </summary>
        private void UpdateSelection()
        {
            if (!this.IsModeEnabled || this.AvailableProducts == null)
            {
                return;
            }

            var filteredMachines = this.AvailableProducts
                .Where(m => m.IsSelected)
                .Select(m => m.Product.ProductNumber)
                .ToArray();

            var excludedMachines = this.AvailableProducts
                .Select(m => m.Product.ProductNumber);

            this.SelectedMachines = this.SelectedMachines
                .Except(excludedMachines)
                .Concat(filteredMachines)
                .ToList();
        }

        /// <summary>
        /// With toggled true, every visible item is ticked. With toggled false, items are cleared
        /// only while every item is still ticked; if AreAllSelected is already false, for example
        /// after one item was unticked, the remaining ticks stay.
        /// </summary>
        public void SelectAll(bool toggled)
        {
            if (this.AvailableProducts == null)
            {
                return;
            }

            if (toggled)
            {
                foreach (var machine in AvailableProducts)
                {
                    machine.IsSelected = true;
                }
            }
            else if (this.AreAllSelected)
            {
                foreach (var machine in AvailableProducts)
                {
                    machine.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Updates one checkbox and raises AreAllSelected so bindings on it read the new state.
        /// </summary>
        public void SelectMachine(MachineSelection context, bool value)
        {
            context.IsSelected = value;
            this.RaisePropertyChanged(nameof(this.AreAllSelected));
        }
    }
}
