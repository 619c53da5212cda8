/*
 * Loads the legal-notice HTML for the user's country into a web view source when the page is
 * prepared. The country comes from the user service or, if that is empty, from the region of the
 * UI culture. An English file is used when no file exists for the country.
 */
using MvvmCross.Base;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;

using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class LegalNoticeViewModel : MvxViewModel
    {
        private readonly IMvxResourceLoader resourceLoader;
        private readonly ICultureHelper cultureHelper;
        private readonly IUserService userService;
        private WebViewSource webViewSource;

        public LegalNoticeViewModel(IMvxResourceLoader resourceLoader, ICultureHelper cultureHelper,
                                    IUserService userService)
        {
            this.resourceLoader = resourceLoader;
            this.cultureHelper = cultureHelper;
            this.userService = userService;
        }

        public WebViewSource WebViewSource
        {
            get => webViewSource;
            private set => SetProperty(ref webViewSource, value);
        }

        public override void Prepare()
        {
            WebViewSource = GetWebViewSource();
        }

        private WebViewSource GetWebViewSource()
        {
            var country = userService.GetUserCountry();
            // Null and empty both lead to the culture-based fallback.
            if (string.IsNullOrEmpty(country))
            {
                var uiCulture = cultureHelper.GetUICulture();
                country = cultureHelper.GetRegionByCulture(uiCulture).TwoLetterISORegionName;
            }

            // For country DE this looks for service_app_legal_notice_DE.html. Region names are
            // upper case, matching the EN fallback name.
            var fileName = $"service_app_legal_notice_{country}.html";
            if (!resourceLoader.ResourceExists(fileName))
            {
                // The fallback file is loaded without a further existence check.
                fileName = "service_app_legal_notice_EN.html";
            }

            return new HtmlWebViewSource
            {
                Html = resourceLoader.GetTextResource(fileName)
            };
        }
    }
}
