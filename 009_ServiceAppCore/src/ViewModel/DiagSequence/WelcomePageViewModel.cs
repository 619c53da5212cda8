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
    public class WelcomePageViewModel : DiagSequenceViewModelBase
    {
        /// <summary>
        /// Give the detail of text which is binded to Title View on the welcome page
        /// </summary>
        public TitleViewModel TitleDetail
        {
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
        /// Give the detail of text which is binded to test information view on the welcome page
        /// </summary>
        public string TestInformation
        {
            get
            {
                // Backed by the base class value store under this property's name.
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Provide the start button text on the welcome page
        /// </summary>
        public string StartButton
        {
            get
            {
                // Fixed localized text with no setter.
                return LocalizationResource.StartButtonText;
            }
        }
        /// <summary>
        /// Provide the skip button text on the welcome page
        /// </summary>
        public string SkipButton
        {
            get
            {
                return LocalizationResource.SkipButtonText;
            }
        }
        /// <summary>
        /// Give the command on start button click on the welcome page.
        /// </summary>
        public ICommand CmdStart
        {
            get
            {
                // Each read of this property builds a new Command instance. Start and Skip use
                // separate debounce keys.
                return new Command(async () => await Start());
            }
        }
        /// <summary>
        /// Give the command on skip button click on the welcome page.
        /// </summary>
        public ICommand CmdSkip
        {
            get
            {
                return new Command(async () => await Skip());
            }
        }
        /// <summary>
        /// On start button execute test to proceed the diagnostic sequence
        /// </summary>
        /// <returns></returns>
        private async Task Start()
		{
            // ExecuteTest runs only when ShouldBounce returns true for "WelcomeStart", so rapid
            // taps cannot start the test repeatedly.
            if (EventDebouncer.ShouldBounce("WelcomeStart"))
            {
                await AppFactory.DiagObj.ExecuteTest();
            }
        }
        /// <summary>
        /// On skip button execute next step with skip status to proceed the 
        /// diagnostic sequence
        /// </summary>
        /// <returns></returns>
        private async Task Skip()
		{
            // Skip has its own debounce key, so a recent Start tap does not block it and a recent
            // Skip tap does not block Start.
            if (EventDebouncer.ShouldBounce("WelcomeSkip"))
            {
                // Skipping goes straight to the next step with a Skipped status, and the test
                // never runs.
                await AppFactory.DiagObj.ProcessNextStep(TestStatus.Skipped);
            }
        }
    }
}
