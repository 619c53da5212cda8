/*
 * A content view whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Components
{
    public partial class MediaUpload : ContentView
    {
        public MediaUpload()
        {
            InitializeComponent();
        }
    }
}
