using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ServiceApp.View.Popup
{
    public class PopupBase:Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Leaves the content at half opacity once opening finishes.
        /// </summary>
        protected virtual Task OnAppearingAnimationEnd()
        {
            return this.Content.FadeTo(0.5);
        }

        protected virtual Task OnDisappearingAnimationBegin()
        {
            return this.Content.FadeTo(1);
        }

        /// <summary>
        /// Outside taps never close it; subclasses must dismiss the popup themselves.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // false: background click cannot dismissPopup
            // true: background click can dismissPopup
            return false;
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // true: hardware back key no action
            return true;
        }
    }
}
