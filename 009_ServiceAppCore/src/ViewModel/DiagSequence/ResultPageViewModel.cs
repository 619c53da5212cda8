/*
 * Shows the outcome of one diagnostic step through bindable title, test information, result text,
 * status, icon and visibility flags. Callers fill these properties. The success and failure
 * indicators start hidden until a caller sets them. The Next command is debounced and then always
 * calls AppFactory.DiagObj.ProcessNextStep with TestStatus.Success, whatever result is displayed.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class ResultPageViewModel : DiagSequenceViewModelBase
    {
        public ResultPageViewModel()
        {
            // Neither outcome indicator is visible until a caller sets one.
            SuccessVisiblity = false;
            FailedVisiblity = false;
        }

        public ICommand CmdNext
        {
            get
            {
                // A new Command is created each time the property is read.
                return new Command(async () =>
                {
                    await Next();
                });
            }
        }

        public TitleViewModel TitleDetail
        {
            get { return GetValue<TitleViewModel>(); }
            set { SetValue(value); }
        }

        public string NextText
        {
            get { return LocalizationResource.NextButtonText; }
        }

        public string TestInformation
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Result
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool SuccessVisiblity
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool FailedVisiblity
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The icon can be supplied either as an ImageSource here or as a resource path through
        /// ResultIconPath.
        /// </summary>
        public ImageSource ResultIcon
        {
            get { return GetValue<ImageSource>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gets or sets the result icon path.
        /// For loading image from resource folder
        /// </summary>
        /// <value>The result icon.</value>
        public string ResultIconPath
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Status
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Next button functionality. Processes the next step with success status.
        /// </summary>
        private async Task Next()
        {
            // Repeated taps within the debounce window are ignored, so the next step is not
            // requested twice.
            if (!EventDebouncer.ShouldBounce("ResulPageNext"))
            {
                return;
            }
            // Success is passed unconditionally; the shown result does not change the status sent
            // forward.
            await AppFactory.DiagObj.ProcessNextStep(TestStatus.Success);
        }
    }
}
