/*
 * Tabbed home page with a localized title that asks for camera permission whenever the second tab
 * is selected.
 */
using ServiceApp.CustomControls;
using ServiceApp.Core.Resources.Strings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeDetailPage : CustomTabbedPage
    {
        public HomeDetailPage()
        {
            InitializeComponent();
            //Localize Title
            this.Title = LocalizationResource.HomeTitle;
        }

        private void OnCurrentPageChanged(object sender, System.EventArgs e)
        {
            // Index 1 is taken to be the AutoScanPage tab; switching to any other tab leaves
            // camera permission untouched.
            if (this.Children.IndexOf(this.CurrentPage) == 1)
            {
                var auto = (this.CurrentPage as AutoScanPage);
                auto.CheckCameraPermission();
            }
        }
    }
}
