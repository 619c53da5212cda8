/*
 * Displays a local HTML file in a web view. Prepare copies the parameter's title and reads the
 * whole file at FilePath into an HtmlWebViewSource, which the view gets through WebViewSource.
 */
using System.IO;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels
{
    public class LocalHtmlViewModel : MvvmCross.ViewModels.MvxViewModel<LocalHtmlParameter>
    {
        private WebViewSource webViewSource;
        public WebViewSource WebViewSource
        {
            get => webViewSource;
            private set => SetProperty(ref webViewSource, value);
        }

        private string title;
        public string Title
        {
            get => title;
            private set => SetProperty(ref title, value);
        }

        public override void Prepare(LocalHtmlParameter parameter)
        {
            Title = parameter.Title;
            WebViewSource = GetWebViewSource(parameter.FilePath);
        }

        private static WebViewSource GetWebViewSource(string filePath)
        {
            // The read is synchronous and runs inside Prepare, so a large file delays navigation
            // and a missing file makes Prepare throw.
            return new HtmlWebViewSource { Html = File.ReadAllText(filePath) };
        }
    }
}
