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
    public class UserInstructionPageViewModel : DiagSequenceViewModelBase
    {
        /// <summary>
        /// Give the detail of text which is binded to Title View on the user instruction page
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
        /// Give the detail of text which is binded to test information view on the user instruction page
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
        /// Provide the next text which is binded to next button text view on the user instruction page
        /// </summary>
        public string NextText
        {
            get
            {
                // Fixed localized text with no setter.
                return LocalizationResource.NextButtonText;
            }
        }
        /// <summary>
        /// Give the detail of text which is binds to User instruction
        /// </summary>
        public string UserInstruction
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
        /// Give the command on next button click on the user instruction page.
        /// </summary>
        public ICommand CmdNext
        {
            get
            {
                // Each read of this property builds a new Command instance. The async lambda is
                // fire-and-forget from the command's point of view.
                return new Command(async () => await Next());
            }
        }
        /// <summary>
        /// On next button execute manual auto to proceed the diagnostic sequence
        /// </summary>
        /// <returns></returns>
        private async Task Next()
        {
            // ProcessManualAuto runs only when ShouldBounce returns true for
            // "UserInstructionNext", which guards against repeated Next taps.
            if (EventDebouncer.ShouldBounce("UserInstructionNext"))
            {
                // This step only confirms that the instructions were read. No pass or fail is
                // recorded here.
                await AppFactory.DiagObj.ProcessManualAuto();
            }
        }
    }
}
