/*
 * Shared base for the diagnosis sequence view models. It exposes the model number from
 * AppState.AppIdent and attaches and detaches a disconnect handler on the service box handler. It
 * also offers back navigation that closes the service module and returns to the diagnosis home
 * page, and it builds the title view model. CmdBack asks for confirmation before going back, and
 * subclasses can override either back hook.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ServiceApp.Core.Common;
using ServiceApp.Core.Controller;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;
using static ServiceApp.Core.Common.AppState;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class DiagSequenceViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagSequenceViewModelBase"/> class.
        /// </summary>
        public DiagSequenceViewModelBase()
        {
        }

        /// <summary>
        /// Gets the ModelNumber from the AppState.AppIdent.ModelName
        /// </summary>
        public string ModelNumber
        {
            get
            {
                // Returns an empty string rather than null when AppIdent or its model name is
                // missing, so the title logic can test it with string.IsNullOrEmpty.
                if (AppIdent != null && AppIdent.ModelName != null)
                {
                    return AppIdent.ModelName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Register Events
        /// </summary>
        public void RegisterEvents()
        {
            // RegisterEvents and UnRegisterEvents must be paired on the same handler instance.
            // Calling RegisterEvents twice subscribes twice, so a disconnect runs the handler
            // twice, and one UnRegisterEvents call then removes only one of those subscriptions.
            AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).ClientDisConnected += this._comm_ClientDisConnected;
        }

        /// <summary>
        /// UnRegister Events
        /// </summary>
        public void UnRegisterEvents()
        {
            AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).ClientDisConnected -= this._comm_ClientDisConnected;
        }

        private void _comm_ClientDisConnected(object sender, System.EventArgs e)
        {
            // On disconnect, the event is logged and handling passes to
            // DiagSequenceController.DeviceDisconnected.
            AppFactory.Resolve<ILoggerService>().LogInfo(nameof(DiagSequenceViewModelBase) + " - Device Disconnected");
            DiagSequenceController.DeviceDisconnected();
        }

        public virtual async Task BeforeBackConfirmation()
        {
            string title = LocalizationResource.Warning;
            string message = LocalizationResource.DiagnosisBackConfirmation;
            await AppFactory.Resolve<IPopupService>().ShowConfirmationAlertWithWarning(title, message, this.GoBack, null, true);
        }

        public virtual void BeforeBackWithoutConfirmation()
        {
            this.GoBack();
        }

        /// <summary>
        /// Closes the service module only when DiagObj exists, then removes the page and goes to
        /// the diagnosis home page. As an async void method, it is started from the confirmation
        /// callback or from BeforeBackWithoutConfirmation without being awaited.
        /// </summary>
        private async void GoBack()
        {
            if (AppFactory.DiagObj != null)
            {
                await AppFactory.DiagObj.CloseServiceModule();
            }

            await AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
        }

        public ICommand CmdBack => new Command(async () => await this.BeforeBackConfirmation());

        /// <summary>
        /// Is Connected
        /// </summary>
        /// <returns>True if connected, False if not</returns>
        protected bool IsConnected()
        {
            return AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected();
        }

        /// <summary>
        /// Populate Title Details
        /// </summary>
        /// <param name="modelNumber">modelNumber</param>
        /// <param name="functionName">functionName</param>
        /// <param name="ofLable">ofLable</param>
        public void PopulateTitle(string modelNumber, string functionName, string ofLable = "")
        {
            // FunctionName depends on the ModelNumber property from AppIdent, not on the
            // modelNumber parameter. With no model name, it is functionName as given. Otherwise a
            // name of "Diagnostics" becomes "/  Diagnostics", and an empty name stays empty.
            this.TitleVM = new TitleViewModel
            {
                ModelNumber = modelNumber,
                FunctionName = string.IsNullOrEmpty(this.ModelNumber) ? functionName : string.IsNullOrEmpty(functionName) ? string.Empty : "/  " + functionName,
                OfLabelText = ofLable
            };
        }

        /// <summary>
        /// Gets or sets the Title VM
        /// </summary>
        public TitleViewModel TitleVM
        {
            get { return this.GetValue<TitleViewModel>(nameof(this.TitleVM)); }
            set { this.SetValue(value, nameof(this.TitleVM)); }
        }
    }
}
