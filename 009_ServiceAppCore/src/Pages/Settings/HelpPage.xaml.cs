/*
 * Content page tied to HelpViewModel through MvvmCross; its constructor only builds the page's
 * controls from its XAML markup.
 */
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;

namespace ServiceApp.Core.Pages.Settings
{
    public partial class HelpPage : MvxContentPage<HelpViewModel>
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }
}
