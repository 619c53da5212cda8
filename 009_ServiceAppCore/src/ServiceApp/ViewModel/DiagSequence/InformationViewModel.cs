/*
 * Runs a confirm-then-act flow chosen by the InfoStatus given to the constructor: clearing
 * appliance errors, or confirming a firmware or setting-file update. The constructor starts
 * ShowInformation, which shows the matching confirmation popup with an OK and a cancel callback.
 * Cancel closes the popup and removes the current page. Update OK opens the update progress page
 * and then removes the information page from the navigation stack. Clear-error OK builds a request
 * and expected response from the DTC test data, sends them under a loader, and reports the outcome
 * in a popup whose dismissal also closes and goes back.
 */
namespace ServiceApp.ViewModel.DiagSequence
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using ServiceApp.Core.Common;
    using ServiceApp.Core.Interface;
    using ServiceApp.Core.Model;
    using ServiceApp.Core.Resources.Strings;
    using ServiceApp.Core.ViewModel.DiagSequence;

    public class InformationViewModel : DiagSequenceViewModelBase
    {
        /// <summary>
        /// Set once at construction; ShowInformation and GetPageTitle both switch on it, so the
        /// popup and the title always describe the same flow.
        /// </summary>
        private InfoStatus _status;

        public InformationViewModel(InfoStatus status)
        {
            _status = status;
            // ShowInformation is async void, so the constructor does not wait for the popup;
            // control returns here at the first await.
            this.ShowInformation();
        }

        public async void ShowInformation()
        {
            // Any status other than these three, such as AutoScan, matches no case and shows no
            // popup.
            switch (_status)
            {
                case InfoStatus.ClearError:
                    await this.ClearError();
                    break;
                case InfoStatus.FirmwareFileUpdate:
                    await this.FirmwareFileUpdateData();
                    break;
                case InfoStatus.SettingFileUpdate:
                    await this.SettingFileUpdateData();
                    break;
            }
        }

        public string GetPageTitle()
        {
            switch (_status)
            {
                case InfoStatus.ClearError:
                    return LocalizationResource.ClearErrorButtonText;
                case InfoStatus.FirmwareFileUpdate:
                    return LocalizationResource.FirmwareUpdateTitle;
                case InfoStatus.SettingFileUpdate:
                    return LocalizationResource.SettingUpdateTitle;
                // Any status not listed gets an empty title.
                default:
                    return "";
            }
        }
        /// <summary>
        /// To Display the Firmware Update Confirmation popup
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task FirmwareFileUpdateData()
        {
            string title = LocalizationResource.FirmwareUpdateTitle;
            string message = LocalizationResource.FirmwareUpdateConfirmationMessage;
            // If the current and new part numbers are equal, only the message changes to the
            // same-part-number text; the title, the version list and the callbacks stay the same.
            if (AppState.AppIdent.FirmwareFileCurrentPartNumber == AppState.AppIdent.FirmwareFileNewPartNumber)
            {
                message = LocalizationResource.FirmwareUpdateWithSamePartNumber;
            }
            // The list is positional, built by PopulateVersionDetails as current part number, new
            // part number, release date.
            var infoList = this.PopulateVersionDetails(AppState.AppIdent.FirmwareFileCurrentPartNumber, AppState.AppIdent.FirmwareFileNewPartNumber, AppState.AppIdent.FirmwareFileReleaseDate.ToString());
            // Firmware uses the flash-style confirmation, while the setting-file path uses
            // ShowConfirmationUpdateAlert.
            await AppFactory.Resolve<IPopupService>().ShowConfirmationFlashAlert(title, message, infoList, this.FirmwareUpdateDataOk, this.FirmwareUpdateDataCancel);
        }
        private void FirmwareUpdateDataCancel()
        {
            this.PopupCloseAndBack();
        }
        /// <summary>
        /// The popup is closed first, then the progress page is shown, and only then is the
        /// information page removed. This way the removal happens after the new page is already on
        /// the stack.
        /// </summary>
        public async void FirmwareUpdateDataOk()
        {
            this.ClosePopup();
            // The DiagFunctionality value tells the progress page which update to run; the setting
            // path passes SettingProgress instead.
            await this.ShowPage(PageName.UpdateProgressPage, DiagFunctionality.FirmwareProgress);
            this.RemoveInformationPage();
        }

        /// <summary>
        /// in display data page for setting file
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task SettingFileUpdateData()
        {
            string title = LocalizationResource.SettingUpdateTitle;
            string message = LocalizationResource.SettingUpdateConfirmationMessage;
            if (AppState.AppIdent.SettingFileCurrentPartNumber == AppState.AppIdent.SettingFileNewPartNumber)
            {
                message = LocalizationResource.SettingFileUpdateWithSamePartNumberMessage;
            }

            var infoList = this.PopulateVersionDetails(AppState.AppIdent.SettingFileCurrentPartNumber, AppState.AppIdent.SettingFileNewPartNumber, AppState.AppIdent.SettingFileReleaseDate.ToString());

            await AppFactory.Resolve<IPopupService>().ShowConfirmationUpdateAlert(title, message, infoList, this.SettingUpdateOk, this.SettingUpdateCancel);
        }
        private void SettingUpdateCancel()
        {
            this.PopupCloseAndBack();
        }
        public async void SettingUpdateOk()
        {
            this.ClosePopup();
            await this.ShowPage(PageName.UpdateProgressPage, DiagFunctionality.SettingProgress);
            this.RemoveInformationPage();
        }
        /// <summary>
        /// Every cancel path uses this. So does dismissing either clear-error result popup, so
        /// every exit closes the popup and leaves the current page.
        /// </summary>
        private void PopupCloseAndBack()
        {
            AppFactory.Resolve<IPopupService>().ClosePopup();
            AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
        }
        private void ClosePopup()
        {
            AppFactory.Resolve<IPopupService>().ClosePopup();
        }
        private void RemoveInformationPage()
        {
            AppFactory.Resolve<INavigationService>().RemovePageFromStack(PageName.InformationView);
        }
        /// <summary>
        /// Returns three entries in a fixed order; null arguments are kept as null entries, not
        /// dropped.
        /// </summary>
        private List<string> PopulateVersionDetails(string currentVersion, string newVersion, string releaseDate)
        {
            var infoList = new List<string>
            {
                currentVersion,
                newVersion,
                releaseDate,
            };
            return infoList;
        }
        /// <summary>
        /// Clears the error.
        /// </summary>
        /// <returns>The error.</returns>
        private async System.Threading.Tasks.Task ClearError()
        {
            string title = LocalizationResource.ClearErrorQuestionText;
            string message = LocalizationResource.ClearErrorWarningMessage;
            await AppFactory.Resolve<IPopupService>().ShowConfirmationAlert(title, message, this.ClearErrorOk, this.ClearErrorCancel, true);
        }
        private void ClearErrorCancel()
        {
            this.PopupCloseAndBack();
        }
        /// <summary>
        /// Clears the error ok.
        /// </summary>
        public async void ClearErrorOk()
        {
            // ClosePopup is awaited directly here, unlike in the ClosePopup helper, so the
            // confirmation is gone before the loader appears.
            await AppFactory.Resolve<IPopupService>().ClosePopup();
            // Each path hides this loader before showing a result: the normal path at the response
            // check, and the catch block on any exception.
            await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);

            try
            {
                var clearErrorRequest = this.GetJsonReadErrorRequest();
                var clearErrorresponse = this.GetJsonReadErrorJsonResponse();

                // Sends the request and the expected response description together;
                // IsResponseSuccess on the result alone decides success or failure.
                var applianceResponse = await AppFactory.DiagObj.SendReqAndGetRespAsync(clearErrorRequest, clearErrorresponse, "FBK");

                await AppFactory.Resolve<IPopupService>().HideLoader();
                if (applianceResponse.IsResponseSuccess)
                {
                    await this.ShowClearErrorResponsePopup(LocalizationResource.OperationSuccessText, LocalizationResource.ErrorClearSuccessMessage, true);
                }
                else
                {
                    await this.ShowClearErrorResponsePopup(LocalizationResource.OperationFailedText, LocalizationResource.ErrorClearFailedMessage, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or sending the request, such as a bad hex field or a
                // null VSITestSteps, is logged and shown as the same failure popup as an
                // unsuccessful response.
                AppFactory.Resolve<ILoggerService>().LogError("InformationViewModel::ClearErrorOk(),  Exception ", ex);
                await AppFactory.Resolve<IPopupService>().HideLoader();
                await this.ShowClearErrorResponsePopup(LocalizationResource.OperationFailedText, LocalizationResource.ErrorClearFailedMessage, false);
            }
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        private ServiceLibRequestData GetJsonReadErrorRequest()
        {
            var clearErrorRequestData = new ServiceLibRequestData();
            // If DTC is null, the request is returned with default field values. A null
            // VSITestSteps or TestData throws instead, and ClearErrorOk catches it.
            var testData = AppState.VSITestSteps.TestData.DTC;
            if (testData != null)
            {
                // Only entries whose test name equals the clear-error text are kept, and only the
                // first of them is used. An entry with a null DtcDetails throws.
                var requestList = testData.Where(x => x.DtcDetails.TestName == Constants.ClearErrorCodeText).Select(x => x.Request).ToList<Request>();
                if (requestList != null && requestList.Count > 0)
                {
                    // Fields are hex text: "1A" becomes 26 and an empty or null value becomes 0.
                    // Non-hex text throws FormatException, and values above FF throw
                    // OverflowException.
                    clearErrorRequestData.Node = string.IsNullOrEmpty(requestList[0].Node) ? (byte)0 : Convert.ToByte(requestList[0].Node, 16);
                    clearErrorRequestData.Api = string.IsNullOrEmpty(requestList[0].API) ? (byte)0 : Convert.ToByte(requestList[0].API, 16);
                    clearErrorRequestData.OpCode = string.IsNullOrEmpty(requestList[0].OPCode) ? (byte)0 : Convert.ToByte(requestList[0].OPCode, 16);
                    clearErrorRequestData.PayLoads = DiagUtil.GetBytes(requestList[0].Bytes);
                }
            }

            return clearErrorRequestData;
        }
        /// <summary>
        /// Gets the Node Json Response.
        /// </summary>
        /// <returns>The get read error Json Response.</returns>
        private ServiceLibResponseData GetJsonReadErrorJsonResponse()
        {
            var responseData = new ServiceLibResponseData();
            var testData = AppState.VSITestSteps.TestData.DTC;
            if (testData != null)
            {
                // Uses the same filter and first-match rule as the request builder. No Node is set
                // on the response.
                var responseList = testData.Where(x => x.DtcDetails.TestName == Constants.ClearErrorCodeText).Select(x => x.Response).ToList<VSIResponse>();

                if (responseList != null && responseList.Count > 0)
                {
                    responseData.Api = string.IsNullOrEmpty(responseList[0].API) ? (byte)0 : Convert.ToByte(responseList[0].API, 16);
                    responseData.OpCode = string.IsNullOrEmpty(responseList[0].OPCode) ? (byte)0 : Convert.ToByte(responseList[0].OPCode, 16);
                    responseData.PayLoads = DiagUtil.GetBytes(responseList[0].Bytes);
                }
            }
            return responseData;
        }

        /// <summary>
        /// Show the Clearerror response popup page.
        /// </summary>
        /// <param name="operationTitleText">Operation title text.</param>
        /// <param name="operationText">Operation text.</param>
        /// <param name="isSuccess">Is success.</param>
        private async System.Threading.Tasks.Task ShowClearErrorResponsePopup(string operationTitleText, string operationText, bool isSuccess)
        {
            // Both result popups are dismissed through ClearErrorCancel, so after either outcome
            // the popup closes and the page is removed.
            if (isSuccess)
            {
                await AppFactory.Resolve<IPopupService>().ShowSuccess(operationTitleText, operationText, this.ClearErrorCancel);
            }
            else
            {
                await AppFactory.Resolve<IPopupService>().ShowError(operationTitleText, operationText, this.ClearErrorCancel);
            }
        }
    }
}
