/*
 * Downloads the data for one model number typed by the user and, on success, makes that model the
 * current appliance and opens the diagnostics home page. The download step first checks server
 * reachability, then calls the model downloader and branches on its result status. The OK button,
 * the retry button and the downloading flag are set together through SetControls, while a status
 * message and status image report the outcome. An unauthorised result clears popups, resets the
 * stored login-screen preference and shows an error whose OK button opens the login page.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Controller.Downloads;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel
{
    public class SingleModelDownloadViewModel : ViewModelBase
    {
        #region Properties
        public string ModelNumber
        {
            get { return GetValue<string>(); }
            set
            {
                // Surrounding whitespace is removed before storing, so the download and the
                // database lookup both use the trimmed number.
                value = value.Trim();
                SetValue(value);
            }
        }
        public bool IsRetryEnabled
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public string StatusMessage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public bool IsOKEnabled
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsDownloading
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public string ImportStatusImage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ICommand DownloadClick
        {
            get
            {
                return new Command(async () => await DownloadModelAsync());
            }
        }

        #endregion

        #region Methods
        private async Task DownloadModelAsync()
        {
            // A blank number does nothing and leaves all controls unchanged.
            if (string.IsNullOrWhiteSpace(ModelNumber))
            {
                return;
            }

            // While downloading, both buttons are disabled and the downloading flag is on.
            SetControls(false, false, true);
            StatusMessage = LocalizationResource.WaitForDownload;

            var hasServerConnectivity = await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false);
            if (!hasServerConnectivity)
            {
                NoInternetHandling(LocalizationResource.InternetErrorMessageText);
                return;
            }

            var response = await DownloadFactory.GetModelInstance().ModelDataDownloadAsync(ModelNumber);
            switch (response.Status)
            {
                case DownloadResultStatus.Success:
                case DownloadResultStatus.Updated:
                    await PopulateDownloadedModelInfoAsync(); break;
                case DownloadResultStatus.ModelNotExistsInServer:
                    // An unknown model leaves only OK enabled and shows the error image.
                    SetControls(true, false, false);
                    ImportStatusImage = "status_error";
                    StatusMessage = LocalizationResource.Nosuchmodelnumberexists; break;
                case DownloadResultStatus.UnAuthorised: await SessionExpiredHandling(); break;
                case DownloadResultStatus.Failed:
                    // Reachability is checked again, so a failed download is reported as an
                    // internet error when the server is not reachable and as a server error
                    // otherwise.
                    var result = await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false);

                    if (!result)
                    {
                        NoInternetHandling(LocalizationResource.InternetErrorMessageText);
                    }
                    else
                        NoInternetHandling(LocalizationResource.ServerErrorText);
                    break;
            }
        }

        private void SetControls(bool okButtonState, bool retryButtonState, bool isDownloading)
        {
            IsOKEnabled = okButtonState;
            IsRetryEnabled = retryButtonState;
            IsDownloading = isDownloading;
        }

        private async Task PopulateDownloadedModelInfoAsync()
        {
            // Marks the local database as changed by this download.
            AppFactory.IsLocalDbUpdated = true;
            var result = await AppFactory.GetDb().GetParticularModelusingModelNoAsync(ModelNumber, AppState.RegionId);

            // Only the first row is used. With no row the error state is shown, with OK and retry
            // enabled.
            if (result != null && result.Count > 0)
            {
                // The new identity carries only the model name, and the test steps for both
                // sequences and the previous diagnostic object are cleared.
                AppState.AppIdent = new ApplianceIdentifier { ModelName = result[0].ModelNo };
                AppState.ModelImportId = result[0].ModelImportId;
                AppState.VSITestSteps = null;
                AppState.SNTestSteps = null;
                AppFactory.DiagObj = null;
                ImportStatusImage = "status_success";
                SetControls(false, false, false);
                // The success image stays on screen for two seconds before the popup closes and
                // navigation runs on the main thread.
                await Task.Delay(2000);
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().ClosePopup();
                    await ShowPage(PageName.DiagHomePage, DiagFunctionality.Diagnosis);
                });
            }
            else
            {
                NoInternetHandling(LocalizationResource.ServerErrorText);
            }
        }

        /// <summary>
        /// Popups are removed in a first main-thread call, and the preference update and error
        /// popup follow in a second one.
        /// </summary>
        private async Task SessionExpiredHandling()
        {
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
            });
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.GetDb().InsertPreference(Constants.LOGIN_SCREEN, Constants.FALSE);
                await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.SessionInvalidErrorMessage, LocalizationResource.InvalidSessionDescription, SessionExpiredOkCall);
            });


        }

        private async void SessionExpiredOkCall()
        {
            await AppFactory.Resolve<INavigationService>().ShowPage(PageName.LoginPage, DiagFunctionality.Diagnosis);
        }

        /// <summary>
        /// Used for connectivity, server and empty-lookup errors: both OK and retry are enabled,
        /// downloading stops, and the given message shows with the error image.
        /// </summary>
        private void NoInternetHandling(string message)
        {
            SetControls(true, true, false);
            StatusMessage = message;
            ImportStatusImage = "status_error";
        }

        #endregion
    }
}
