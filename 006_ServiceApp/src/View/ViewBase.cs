/*
 * Abstract page base that hides the navigation back button on Android and shows it on all other
 * platforms.
 */
using Xamarin.Forms;

namespace ServiceApp.View
{
    public abstract class ViewBase : ContentPage
    {
        public ViewBase()
        {
            if (Device.RuntimePlatform == Device.Android)
                NavigationPage.SetHasBackButton(this, false);
            else
                NavigationPage.SetHasBackButton(this, true);
        }
    }
}
