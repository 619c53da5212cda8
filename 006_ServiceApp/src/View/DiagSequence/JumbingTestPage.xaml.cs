/*
 * Code-behind for a page that lists jumping test items: selecting one stores its step in shared
 * app state, clears the list selection and asks the bound view model to start the diagnostic
 * sequence.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumbingTestPage : DiagSequenceBase
    {
        public JumbingTestPage()
        {
            InitializeComponent();
            Title = LocalizationResource.JumpingTestTitle;
            var vm = new JumbingTestViewModel();
            BindingContext = vm;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("TestItemSelected"))
                return;

            var item = e.SelectedItem as JumbTestModel;

            // Clearing SelectedItem below fires this handler again with a null item, which exits
            // here.
            if (item == null)
                return;

            AppState.TestStep = item.Step;
            ((ListView)sender).SelectedItem = null;
            (BindingContext as JumbingTestViewModel)?.StartDaig();
        }
    }
}
