/*
 * A TabbedPage subclass that adds nothing to the base constructor.
 */
using Xamarin.Forms;

namespace ServiceApp.CustomControls
{
    public class CustomTabbedPage : TabbedPage
    {
        public CustomTabbedPage()
        {
        }
    }
}
