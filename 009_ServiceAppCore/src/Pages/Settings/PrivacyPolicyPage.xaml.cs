/*
 * Defines a content page bound to PrivacyPolicyViewModel, which MvvmCross shows modally because of
 * its MvxModalPresentation attribute.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Pages.CustomComponents;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ServiceApp.Core.Pages.Settings
{
    /// <summary>
    /// The page that displays the privacy policy
    /// </summary>
    [MvxModalPresentation]
    public partial class PrivacyPolicyPage : MvxContentPage<PrivacyPolicyViewModel>
    {
        /// <inheritdoc />
        public PrivacyPolicyPage()
        {
            // Loads the page's XAML layout, so its controls exist only after this call.
            InitializeComponent();
        }
    }
}
