/*
 * Keeps a view-model flag and the assignment-type picker in step: when the flag turns true the
 * picker is focused, which opens it, and when the picker loses focus the flag is set back to
 * false.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.ServiceReports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.ServiceReports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceReportsPage : MvxContentPage<ServiceReportsViewModel>
    {
        public ServiceReportsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.ViewModel.PropertyChanged += this.ViewModelOnPropertyChanged;
            AssignmentTypeFilterPicker.Unfocused += this.AssignmentTypeFilterPickerOnUnfocused;
        }

        private void AssignmentTypeFilterPickerOnUnfocused(object sender, FocusEventArgs e)
        {
            // Resets the flag when the picker closes, so the next open request changes it from
            // false to true.
            this.ViewModel.IsAssignmentTypeFilterOpen = false;
        }

        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ServiceReportsViewModel.IsAssignmentTypeFilterOpen))
            {
                // A change to false does nothing here, because closing is driven by the picker
                // losing focus.
                if (this.ViewModel.IsAssignmentTypeFilterOpen)
                {
                    // Focus is posted to the main thread because the property change may be raised
                    // off the UI thread.
                    this.Dispatcher.BeginInvokeOnMainThread(() => AssignmentTypeFilterPicker.Focus());
                }
            }
        }
    }
}
