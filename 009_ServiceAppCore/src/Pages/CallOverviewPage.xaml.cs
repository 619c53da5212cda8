/*
 * Keeps two filter pickers in step with the view model's IsStatusFilterOpen and
 * IsMachineFilterOpen flags. A flag turning true focuses its picker, which opens it, and the
 * picker losing focus sets the flag back to false. The handlers are attached in OnAppearing.
 */
using System.ComponentModel;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true)]
    public partial class CallOverviewPage : MvxContentPage<CallOverviewViewModel>
    {
        public CallOverviewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            CallStateFilterPicker.Unfocused += CallStateFilterPickerOnUnfocused;
            MachineFilterPicker.Unfocused += MachineFilterPickerOnUnfocused;
        }

        private void MachineFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            // Clearing the flag when the picker closes keeps the view model's state matching what
            // is on screen.
            ViewModel.IsMachineFilterOpen = false;
        }

        private void CallStateFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.IsStatusFilterOpen = false;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsStatusFilterOpen):
                    // Only a true value focuses the picker, so the false set by an Unfocused
                    // handler ends here without reopening it.
                    if (ViewModel.IsStatusFilterOpen)
                    {
                        // The focus call is queued on the main thread, because PropertyChanged may
                        // be raised from another thread.
                        Dispatcher.BeginInvokeOnMainThread(() => CallStateFilterPicker.Focus());
                    }

                    break;
                case nameof(ViewModel.IsMachineFilterOpen):
                    if (ViewModel.IsMachineFilterOpen)
                    {
                        Dispatcher.BeginInvokeOnMainThread(() => MachineFilterPicker.Focus());
                    }

                    break;
            }
        }
    }
}
