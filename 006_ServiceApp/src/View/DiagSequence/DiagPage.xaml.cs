/*
 * Sets up the diagnostics page by setting its localized title, building the XAML layout, then
 * binding that layout to a fresh view model made for each page.
 */
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagPage : DiagSequenceBase
    {
        DiagPageViewModel _diagPageViewModel;
        public DiagPage() 
        {
            this.Title = LocalizationResource.DiagnosticsTitle;
            InitializeComponent();
            _diagPageViewModel = new DiagPageViewModel();
            // Child elements inherit this context, so the page's XAML bindings resolve against
            // this view model.
            this.BindingContext = _diagPageViewModel;
        }
    }
}
