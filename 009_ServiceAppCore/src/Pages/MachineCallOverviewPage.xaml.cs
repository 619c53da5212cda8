/*
 * Keeps the call-state filter picker in step with the view model's IsStatusFilterOpen flag. When
 * the flag turns true the picker is focused, and when the picker loses focus the flag is reset to
 * false.
 */
using System.ComponentModel;
using ServiceApp.Core.Pages.Components;
using ServiceApp.Core.ViewModels;
using MvvmCross.Forms.Views;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    public partial class MachineCallOverviewPage : MvxContentPage<MachineCallOverviewViewModel>
    {
        public MachineCallOverviewPage()
        {
            InitializeComponent();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.ViewModel.PropertyChanged += this.ViewModelOnPropertyChanged;
            this.CallStateFilterPicker.Unfocused += CallStateFilterPickerOnUnfocused;
        }

        private void CallStateFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            this.ViewModel.IsStatusFilterOpen = false;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to true acts here, so the unfocus handler's reset to false does not
            // refocus the picker.
            if (e.PropertyName == nameof(this.ViewModel.IsStatusFilterOpen) &&
                this.ViewModel.IsStatusFilterOpen == true)
            {
                // Focus is queued onto the main thread, since the notification arrives on
                // whichever thread set the property.
                this.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    this.CallStateFilterPicker.Focus();
                });
            }
        }
    }
}
