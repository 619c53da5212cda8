/*
 * Shows the localized help HTML in a WebView that fills a stack layout, titled with the localized
 * help title.
 */
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            Title = LocalizationResource.HelpTitle;
            WebView wv = new WebView
            {
                Source = new HtmlWebViewSource { Html = LocalizationResource.HelpPage },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // FillAndExpand on the WebView lets it take the stack layout's full height.
            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(wv);
            Content = stackLayout;
        }
    }
}
