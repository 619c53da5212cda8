/*
 * Xamarin.Forms view whose constructor only loads the layout declared in its XAML.
 */
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels.Components;

using Xamarin.Forms;

namespace ServiceApp.Core.Pages.Components
{
    public partial class CallListView : ContentView
    {
        public CallListView()
        {
            InitializeComponent();
        }
    }
}
