/*
 * Code-behind for the automatic scan page; all of its behaviour comes from ScanView.
 */
using ServiceApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoScanPage : ScanView
    {
        public AutoScanPage() : base()
        {
        }
    }
}
