/*
 * Forwards switch toggles on the machine selection page to its view model, one row at a time or
 * all at once.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MachineSelectionPage : MvxContentPage<MachineSelectionViewModel> {
        /// <summary>
        /// Set only while SelectAll runs, so row Toggled events raised during that call are ignored
        /// instead of reaching SelectMachine.
        /// </summary>
        private bool isToggling;

        public MachineSelectionPage() {
            InitializeComponent();
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e) {
            if (isToggling) {
                return;
            }

            // Uses the toggled switch's binding context as the MachineSelection to update.
            ViewModel?.SelectMachine((sender as Switch).BindingContext as MachineSelection, e.Value);
        }

        private void SelectAll_OnToggled(object sender, ToggledEventArgs e) {
            if (isToggling) {
                return;
            }
            
            isToggling = true;
            ViewModel?.SelectAll(e.Value);
            isToggling = false;
        }
    }
}
