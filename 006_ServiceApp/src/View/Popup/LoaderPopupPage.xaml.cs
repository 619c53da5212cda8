/*
 * Shows a compiled XAML popup page whose bindings read from the loader page model that the caller
 * passes in.
 */
using Rg.Plugins.Popup.Pages;
using ServiceApp.Core.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderPopupPage : PopupBase
    {
        public LoaderPopupPage(LoaderPopupPageModel bindingViewModel)
        {
            InitializeComponent();
            // Child elements inherit this context, so their XAML bindings resolve against the
            // given model.
            BindingContext = bindingViewModel;
        }
    }
}
