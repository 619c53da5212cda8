/*
 * Code-behind for a Xamarin.Forms menu page that loads its XAML, binds a new MenuMasterViewModel
 * and exposes the menu list.
 */
using ServiceApp.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterPage : ContentPage
    {
        public ListView ListView;

        public MenuMasterPage()
        {
            InitializeComponent();
            BindingContext = new MenuMasterViewModel();
            // MenuItemsListView is only set once InitializeComponent has run, so this line must
            // stay after it.
            ListView = MenuItemsListView;

        }
    }
}
