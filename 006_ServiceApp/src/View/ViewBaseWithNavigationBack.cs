/*
 * Abstract page base with ViewBase's platform back-button rule, plus an overridable handler that
 * removes the current page through the navigation service.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using Xamarin.Forms;

namespace ServiceApp.View
{
    public abstract class ViewBaseWithNavigationBack : ContentPage
    {
        public ViewBaseWithNavigationBack()
        {
            if (Device.RuntimePlatform == Device.Android)
                NavigationPage.SetHasBackButton(this, false);
            else
                NavigationPage.SetHasBackButton(this, true);
        }

        public virtual async void SetCustomBackButton()
        {
            // The service is resolved from AppFactory on each call rather than being kept in a
            // field.
            await AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
        }
    }
}
