/*
 * Base page for the diagnostic sequence screens: sets a localized title and a toolbar icon,
 * registers the bound view model's events while the page is shown and unregisters them when it
 * leaves, and refreshes network connection types on every appearance.
 */
using Rg.Plugins.Popup.Extensions;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using ServiceApp.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    public class DiagSequenceBase : ViewBase
    {
        public DiagSequenceBase()
        {
            Title = LocalizationResource.FunctionalTestButtonText;
            ToolbarItems.Add(new ToolbarItem() { Icon = "connected.png" });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only a DiagSequenceViewModelBase binding context gets events, so other contexts are
            // skipped without error.
            if (BindingContext is DiagSequenceViewModelBase model)
            {
                model.RegisterEvents();
            }
            AppFactory.Resolve<NetworkServiceBase>().RefreshConnectionTypes();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is DiagSequenceViewModelBase model)
            {
                model.UnRegisterEvents();
            }
        }

        public virtual void SetCustomBackButton()
        {
            (BindingContext as DiagSequenceViewModelBase)?.BeforeBackConfirmation();
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the default page pop never
        /// happens here.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as DiagSequenceViewModelBase)?.BeforeBackConfirmation();
            return true;
        }
    }
}
