/*
 * Loads a localized HTML help page from bundled resources into a web view source. Prepare takes
 * the template name from the navigation parameter. GetWebViewSource builds a file name from that
 * name and the UI culture's language, falls back to English, and puts the support email address
 * into the HTML.
 */
using MvvmCross.Base;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class HelpViewModel : MvxViewModel<HelpParameter>
    {
        private readonly IMvxResourceLoader resourceLoader;
        private readonly ICultureHelper cultureHelper;
        /// <summary>
        /// Stays null when neither the localized file nor the English file exists.
        /// </summary>
        private WebViewSource webViewSource;

        public HelpViewModel(IMvxResourceLoader resourceLoader, ICultureHelper cultureHelper)
        {
            this.resourceLoader = resourceLoader;
            this.cultureHelper = cultureHelper;
        }

        public WebViewSource WebViewSource
        {
            get => webViewSource;
            private set => SetProperty(ref webViewSource, value);
        }

        public override void Prepare(HelpParameter parameter)
        {
            // Builds the source once, from the template named in the navigation parameter.
            WebViewSource = GetWebViewSource(parameter.TemplateName);
        }

        /// <summary>
        /// Only supports two-letter ISO language names for example: "EN", "DE", "FR"
        /// </summary>
        /// <returns>
        /// The file name for the language.
        /// </returns>
        /// <param name='templateName'>
        /// Template name.
        /// </param>
        /// <param name='twoLetterIsoLanguageName'>
        /// Two letter iso language name.
        /// </param>
        private static string FileNameForLanguage(string templateName, string twoLetterIsoLanguageName)
        {
            return $"{templateName}_{twoLetterIsoLanguageName}.html";
        }

        private WebViewSource GetWebViewSource(string templateName)
        {
            var uiCulture = cultureHelper.GetUICulture();

            // For template service_app_faq and a French UI culture this gives
            // service_app_faq_fr.html. Only the two-letter language goes into the name, so
            // regional cultures such as fr-CA map to the same file.
            var fileName = FileNameForLanguage(templateName, uiCulture.TwoLetterISOLanguageName);

            if (!resourceLoader.ResourceExists(fileName))
            {
                // English is the only fallback. If that file is missing too, the method returns
                // null and the web view gets no source.
                fileName = FileNameForLanguage(templateName, "en");

                if (!resourceLoader.ResourceExists(fileName))
                {
                    return null;
                }
            }

            return new HtmlWebViewSource
            {
                Html = resourceLoader.GetTextResource(fileName)?.Replace("{{{EMAIL_ADDRESS}}}", AppSpecifics.support_email_address)
            };
        }
    }
}
