using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, NoHistory = false, WrapInNavigationPage = false, Position = TabbedPosition.Root)]
    public partial class RootPage : MvxTabbedPage<RootViewModel>
    {
        private const string UnselectedColor = "DarkGrayColor";
        private const string SelectedColor = "BlueColor";

        private Page lastPage;

        /// <summary>
        /// Set after the first appearance so Initialize runs only once, even though OnAppearing
        /// fires again each time the page reappears.
        /// </summary>
        private bool didAppear;

        public RootPage()
        {
            InitializeComponent();
            UnselectedTabColor = AppResourcesHelper.GetColor(UnselectedColor);
            SelectedTabColor = AppResourcesHelper.GetColor(SelectedColor);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!didAppear)
            {
                // The task is discarded, so OnAppearing returns before the tabs are opened.
                _ = Initialize();
            }

            didAppear = true;
        }

        /// <summary>
        /// Follows tab switches and the view model's Index, opens the tabs and marks the first
        /// one active.
        /// </summary>
        private async Task Initialize()
        {
            CurrentPageChanged += Handle_CurrentPageChanged;
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            await ViewModel.ShowInitialViewModelsCommand.ExecuteAsync();
            // Called by hand once the tabs exist so the starting tab gets its selected state and
            // Index without waiting for a tab switch.
            Handle_CurrentPageChanged(this, EventArgs.Empty);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Index))
            {
                // Children and CurrentPage are UI state, so the switch is posted to the main
                // thread; Index must be a valid position in Children.
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    var newCurrentPage = Children[ViewModel.Index];

                    // Setting CurrentPage raises CurrentPageChanged, which writes Index back with
                    // the same value; this check ends that round trip instead of switching again.
                    if (CurrentPage != newCurrentPage)
                    {
                        CurrentPage = newCurrentPage;
                    }
                });
            }
        }

        private void Handle_CurrentPageChanged(object sender, EventArgs e)
        {
            // The previous tab is deselected first, so only one tab shows the selected icon.
            if (lastPage is NavigationPage page)
            {
                SetPageSelected(page, false);
            }

            // Tabs that are not NavigationPages, or whose root page's BindingContext is not
            // ITabbedPage, are ignored and lastPage keeps its old value.
            if (!(CurrentPage is NavigationPage p2))
            {
                return;
            }

            if (!(p2.RootPage.BindingContext is ITabbedPage binding))
            {
                return;
            }

            binding.LogPageTransition();

            MarkPageActive(p2, binding);
        }

        private void MarkPageActive(NavigationPage page, ITabbedPage binding)
        {
            SetPageSelected(page, true);
            // Selecting the third tab, for example, sets Index to 2.
            ViewModel.Index = Children.IndexOf(CurrentPage);
            lastPage = page;
            binding.Refresh();
        }

        private static void SetPageSelected(NavigationPage page, bool selected)
        {
            if (!(page.RootPage.BindingContext is ITabbedPage binding))
            {
                return;
            }

            binding.IsSelected = selected;
            // The icon is read after IsSelected changes so it matches the new selection state.
            page.IconImageSource = binding.CurrentIcon;
        }
    }
}
