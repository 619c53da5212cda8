/*
 * Passes the entry's focus changes to the ErrorNumberViewModel bound as context; if another type
 * or nothing is bound, the handlers do nothing.
 */
using ServiceApp.Core.ViewModels.Components;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages.Components
{
    public partial class ErrorNumber : ContentView
    {
        public ErrorNumber()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Losing focus asks the view model to check the current input.
        /// </summary>
        private void ErrorEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            (BindingContext as ErrorNumberViewModel)?.CheckCurrentInput();
        }

        private void ErrorEntry_OnFocused(object sender, FocusEventArgs e)
        {
            (BindingContext as ErrorNumberViewModel)?.ClearInvalidErrorNumber();
        }
    }
}
