using ServiceApp.Core.Common;
using ServiceApp.Core.Resources.Strings;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    /// <summary>
    /// Provide the implementation of binding user interface components with view model
    /// </summary>
	public class UserConfirmationPageViewModel : DiagSequenceViewModelBase
	{
        /// <summary>
        /// Give the detail of text which is binded to Title View on the user confirmation page
        /// </summary>
        public TitleViewModel TitleDetail
        {
            // Backed by the base class value store. SetValue is expected to raise property change
            // notifications for bindings.
            get
            {
                return GetValue<TitleViewModel>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Give the detail of text which is binded to test information view on the user confirmation page
        /// </summary>
        public string TestInformation
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Provide the success button text on the user confirmation page
        /// </summary>
        public string SuccessText
        {
            get
            {
                // Fixed localized text with no setter, so it raises no change notifications.
                return LocalizationResource.SuccessButtonText;
            }
        }
        /// <summary>
        /// Provide the failure button text on the user confirmation page
        /// </summary>
        public string FailureText
        {
            get
            {
                return LocalizationResource.FaildButtonText;
            }
        }
        /// <summary>
        /// Give the command on success button click on the user confirmation page.
        /// </summary>
        public ICommand CmdSuccess
        {
            get
            {
                // Each read of this property builds a new Command instance.
                return new Command(async () => await Success());
            }
        }
        /// <summary>
        /// Give the command on failure button click on the user confirmation page.
        /// </summary>
        public ICommand CmdFailed
        {
            get
            {
                return new Command(async () => await Failed());
            }
        }
        /// <summary>
        /// Give the detail of text which is binds to User confirmation
        /// </summary>
        public string UserConfirmation
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// On success button execute manual success to proceed the diagnostic sequence
        /// </summary>
        /// <returns></returns>
        private async Task Success()
		{
            // ProcessManualSuccess runs only when ShouldBounce returns true for this key. Each
            // button uses its own key string, so success and failure taps are handled separately.
            if (EventDebouncer.ShouldBounce("UserConfirmationSuccess"))
            {
                // Marks the current manual step as passed and lets the diagnostic sequence move
                // on.
                await AppFactory.DiagObj.ProcessManualSuccess();
            }
        }
        /// <summary>
        /// On failure button execute manual fail to proceed the diagnostic sequence
        /// </summary>
        /// <returns></returns>
        private async Task Failed()
		{
            // Uses a key separate from success, so a tap on one button does not affect the other's
            // debounce state.
            if (EventDebouncer.ShouldBounce("UserConfirmationFailed"))
            {
                // Marks the current manual step as failed and lets the diagnostic sequence move
                // on.
                await AppFactory.DiagObj.ProcessManualFail();
            }
        }
    }
}
