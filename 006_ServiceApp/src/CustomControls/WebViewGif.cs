using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using System;
using Xamarin.Forms;

namespace ServiceApp.CustomControls
{
    public class WebViewGif : WebView
    {

        /// <summary>
        /// Gets or sets gif file name to display (like testGif.gif)
        /// </summary>
        public string GifSource
        {

            // Write-only: each set rebuilds the HTML page and replaces Source, so there is no
            // value to read back.
            set
            {
                HtmlWebViewSource source = new HtmlWebViewSource();
                // On a platform other than iOS or Android the image source stays empty.
                string url = string.Empty;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    //for ios you just have to put the file name with "gif/" folder
                    url = value;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    //for android, file is place under android Platform/Assets/gif folder
                    url = AppFactory.Resolve<IPlatformService>().GetGifDirectory() + value;
                }
                // The table at full width and height centres the image in the view.
                source.Html = String.Format(@"<html><body><table width = 100% height = 100%><tr><td><img src='{0}' /></td></tr></table></body></html>", url);
                SetValue(WebView.SourceProperty, source);
            }
        }

    }
}
