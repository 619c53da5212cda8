/*
 * Shows a privacy policy page from an embedded HTML resource chosen by country, and calls the
 * caller's close callback when the view disappears. Prepare stores the navigation parameter and
 * builds the web view source at once.
 */
using MvvmCross.Base;
using MvvmCross.ViewModels;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class PrivacyPolicyViewModel : MvxViewModel<PrivacyPolicyParameter>
    {
        private readonly IMvxResourceLoader resourceLoader;
        private PrivacyPolicyParameter parameter;
        private WebViewSource webViewSource;

        public WebViewSource WebViewSource
        {
            get => this.webViewSource;
            private set => this.SetProperty(ref this.webViewSource, value);
        }

        public PrivacyPolicyViewModel(IMvxResourceLoader resourceLoader)
        {
            this.resourceLoader = resourceLoader;
        }

        public override void Prepare(PrivacyPolicyParameter vmParameter)
        {
            this.parameter = vmParameter;
            this.WebViewSource = this.GetWebViewSource();
        }

        public override void ViewDisappeared()
        {
            // Relies on Prepare having stored the parameter; the callback itself may be null and
            // is then skipped.
            this.parameter.OnClose?.Invoke();
            base.ViewDisappeared();
        }

        /// <summary>
        /// Builds a name such as service_app_privacy_policy_CN.html; if the loader has no such
        /// resource, WebViewSource is null.
        /// </summary>
        private WebViewSource GetWebViewSource()
        {
            var resource = $"service_app_privacy_policy_{GetCountry()}.html";

            return this.resourceLoader.ResourceExists(resource) ?
                new HtmlWebViewSource { Html = this.resourceLoader.GetTextResource(resource) } :
                null;
        }

        /// <summary>
        /// Always returns the enum name of Country.CN.
        /// </summary>
        private static string GetCountry()
        {
            return Country.CN.ToString();
        }
    }
}
