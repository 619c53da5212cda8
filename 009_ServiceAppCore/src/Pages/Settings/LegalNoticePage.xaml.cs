/*
 * Code-behind for an MvvmCross content page typed to LegalNoticeViewModel, which the
 * MvxModalPresentation attribute tells the Forms presenter to show modally.
 */
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings
{
    [MvxModalPresentation]
    public partial class LegalNoticePage : MvxContentPage<LegalNoticeViewModel>
    {
        public LegalNoticePage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
