/*
 * Keeps the page's two filter pickers in step with the view model's open flags in both directions.
 * When the view model sets a flag to true, the page focuses the matching picker on the main thread
 * so that it opens. When a picker loses focus, the page sets its flag back to false. All of these
 * handlers are attached in OnAppearing.
 */
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxTabbedPagePresentation(WrapInNavigationPage = true, Position = MvvmCross.Forms.Presenters.Attributes.TabbedPosition.Tab)]
    public partial class MachineOverviewPage
    {
        public MachineOverviewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            TechnologyFilterPicker.Unfocused += TechnologyFilterPickerOnUnfocused;
            LocationFilterPicker.Unfocused += LocationFilterPickerOnUnfocused;
        }

        private void TechnologyFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsTechnologyFilterOpen = false;
        }
        
        private void LocationFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsLocationFilterOpen = false;
        }

        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MachineOverviewViewModel.IsTechnologyFilterOpen):
                    // Only a change to true acts here, because the picker's Unfocused handler is
                    // what sets the flag to false.
                    if (ViewModel.IsTechnologyFilterOpen)
                        Dispatcher.BeginInvokeOnMainThread(() =>
                        {
                            TechnologyFilterPicker.Focus();
                        });
                    break;
                case nameof(MachineOverviewViewModel.IsLocationFilterOpen):
                    if (ViewModel.IsLocationFilterOpen)
                        Dispatcher.BeginInvokeOnMainThread(() =>
                        {
                            LocationFilterPicker.Focus();
                        });
                    break;
                // Changes to any other view model property are ignored.
                default:
                    return;
            }
        }
    }
}
