using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    /// <summary>
    /// The order page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(Position = TabbedPosition.Tab, WrapInNavigationPage = true)]
    public partial class OrderPage : MvxContentPage<OrderViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrderPage"/> class.
        /// </summary>
        public OrderPage()
        {
            // Builds the compiled XAML; visibility and enabled state of the shop and
            // pattern-recognition sections come from OrderViewModel bindings.
            InitializeComponent();
        }
    }
}
