/*
 * Keeps the assignment-type filter picker and the view model's IsAssignmentTypeFilterOpen flag in
 * step both ways. Setting the flag to true focuses the picker, and the picker losing focus sets
 * the flag back to false.
 */
using System.ComponentModel;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
	[MvxTabbedPagePresentation(Position = TabbedPosition.Tab, WrapInNavigationPage = true)]
	public partial class CalendarPage : MvxContentPage<CalendarViewModel>
	{
		public CalendarPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Detaching before attaching means repeated OnAppearing calls leave one subscription
			// of each handler, not a growing stack.
			ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
			AssignmentTypeFilterPicker.Unfocused -= AssignmentTypeFilterPickerOnUnfocused;
			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
			AssignmentTypeFilterPicker.Unfocused += AssignmentTypeFilterPickerOnUnfocused;
		}

		private void AssignmentTypeFilterPickerOnUnfocused(object sender, FocusEventArgs e)
		{
			// This raises PropertyChanged again, but the check below returns for false, so it
			// cannot loop back into focusing.
			ViewModel.IsAssignmentTypeFilterOpen = false;
		}

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewModel.IsAssignmentTypeFilterOpen))
            {
                return;
            }

            if (!ViewModel.IsAssignmentTypeFilterOpen)
            {
                return;
            }

            // Focus is queued on the main thread because it touches a native control.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                AssignmentTypeFilterPicker.Focus();
            });
        }
	}
}
