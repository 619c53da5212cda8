/*
 * Backs the diagnosis page's three actions. The functional test first shows a warning; once it is
 * acknowledged, the popup closes and AppFactory.DiagObj.SetJumbingPage runs. Clear error opens an
 * information view in ClearError status, and read error opens the read error page for
 * AppState.ModelDiagId. PopupOk performs the error clearing itself: it builds a request and an
 * expected response from the DTC entry named by Constants.ClearErrorCodeText in
 * AppState.VSITestSteps, sends them through DiagObj and reports success or failure in a popup.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.ViewModel.DiagSequence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class DiagPageViewModel : DiagSequenceViewModelBase
    {
        public ICommand CmdFunctionalTest => new Command(async () => await this.FunctionalTest());

        public ICommand CmdClearError => new Command(async () => await this.ClearError());

        public ICommand CmdReadError => new Command(async () => await this.ReadError());

        private async System.Threading.Tasks.Task FunctionalTest()
        {
            try
            {
                // The debounce check sits inside the try, so an exception from it is also handled
                // by the catch below.
                if (!EventDebouncer.ShouldBounce(nameof(this.FunctionalTest)))
                {
                    return;
                }

                // The warning's OK action is WarningOkClick. If showing the warning fails, this is
                // logged as a test data file error, and the error popup's action removes the
                // current page through GoBack.
                await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.FunctionTestHeaderText, LocalizationResource.EnterDiagnosisWarningMessage, this.WarningOkClick, true);
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(nameof(DiagPageViewModel) + "::" + nameof(this.FunctionalTest) + "(), Test data file error", ex);
                await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText, LocalizationResource.TestFileParseErrorMessage, this.GoBack);
            }
        }

        /// <summary>
        /// Closes the warning first and then hands over to SetJumbingPage on DiagObj. As an async
        /// void method, any exception it raises is not caught here.
        /// </summary>
        private async void WarningOkClick()
        {
            await AppFactory.Resolve<IPopupService>().ClosePopup();
            await AppFactory.DiagObj.SetJumbingPage();
        }

        private void GoBack()
        {
            AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
        }

        private async System.Threading.Tasks.Task ClearError()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.ClearError)))
            {
                return;
            }

            // This handler only navigates: it opens the information view in ClearError status.
            await this.ShowPage<InformationViewModel>(PageName.InformationView, new InformationViewModel(InfoStatus.ClearError));
        }

        private async System.Threading.Tasks.Task ReadError()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.ReadError)))
            {
                return;
            }

            await this.ShowPage<ReadErrorPageModel>(PageName.ReadErrorPage, new ReadErrorPageModel() { ModelDiagId = AppState.ModelDiagId });
        }

        /// <summary>
        /// Closes the current popup and shows the loader, then sends the clear-error request
        /// together with the expected response and the "FBK" argument. Any non-null reply counts as
        /// success. A null reply or an exception hides the loader and shows the failure popup;
        /// exceptions are logged as well.
        /// </summary>
        public async void PopupOk()
        {
            await AppFactory.Resolve<IPopupService>().ClosePopup();
            await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);
            try
            {
                var applianceRequest = this.GetJsonReadErrorRequest();
                var appliancecRequestResponse = this.GetJsonReadErrorJsonResponse();
                var applianceResponse = await AppFactory.DiagObj.SendReqAndGetRespAsync(applianceRequest, appliancecRequestResponse, "FBK");
                // The loader is hidden before either result popup is shown, both here and in the
                // catch.
                await AppFactory.Resolve<IPopupService>().HideLoader();
                if (applianceResponse != null)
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
                AppFactory.Resolve<ILoggerService>().LogError(nameof(DiagPageViewModel) + "::" + nameof(this.PopupOk) + "(), Error with exception", ex);
                await AppFactory.Resolve<IPopupService>().HideLoader();
                await this.ShowClearErrorResponsePopup(LocalizationResource.OperationFailedText, LocalizationResource.ErrorClearFailedMessage, false);
            }
        }

        private async System.Threading.Tasks.Task ShowClearErrorResponsePopup(string operationTitleText, string operationText, bool isSuccess)
        {
            if (isSuccess)
            {
                await AppFactory.Resolve<IPopupService>().ShowSuccess(operationTitleText, operationText, null);
            }
            else
            {
                await AppFactory.Resolve<IPopupService>().ShowError(operationTitleText, operationText, null);
            }
        }

        /// <summary>
        /// Builds the request from the first DTC whose DtcDetails.TestName equals
        /// Constants.ClearErrorCodeText. Node, API and OPCode are hex strings converted to bytes,
        /// and a null or empty string gives 0; for example, "1A" gives 26. With no DTC data or no
        /// match, a default ServiceLibRequestData is returned. Convert.ToByte throws on text that
        /// is not hex or is above FF, and that exception reaches the catch in PopupOk.
        /// </summary>
        private ServiceLibRequestData GetJsonReadErrorRequest()
        {
            ServiceLibRequestData applianceRequestData = new ServiceLibRequestData();
            DTC[] dtcs = AppState.VSITestSteps.TestData.DTC;
            if (dtcs != null)
            {
                List<global::Request> requests = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(dtcs, x => x.DtcDetails.TestName == (Constants.ClearErrorCodeText)), x => x.Request));
                if (requests != null && requests.Count > 0)
                {
                    applianceRequestData.Node = string.IsNullOrEmpty(requests[0].Node) ? (byte)0 : Convert.ToByte(requests[0].Node, 16);
                    applianceRequestData.Api = string.IsNullOrEmpty(requests[0].API) ? (byte)0 : Convert.ToByte(requests[0].API, 16);
                    applianceRequestData.OpCode = string.IsNullOrEmpty(requests[0].OPCode) ? (byte)0 : Convert.ToByte(requests[0].OPCode, 16);
                    applianceRequestData.PayLoads = DiagUtil.GetBytes(requests[0].Bytes);
                }
            }

            return applianceRequestData;
        }

        /// <summary>
        /// Mirrors GetJsonReadErrorRequest for the expected response from the same DTC entry, but
        /// sets no Node: only API, OPCode and the payload bytes are converted.
        /// </summary>
        private ServiceLibResponseData GetJsonReadErrorJsonResponse()
        {
            ServiceLibResponseData applianceResponseData = new ServiceLibResponseData();
            DTC[] dtcs = AppState.VSITestSteps.TestData.DTC;
            if (dtcs != null)
            {
                List<VSIResponse> responses = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(dtcs, x => x.DtcDetails.TestName == (Constants.ClearErrorCodeText)), x => x.Response));
                if (responses != null && responses.Count > 0)
                {
                    applianceResponseData.Api = string.IsNullOrEmpty(responses[0].API) ? (byte)0 : Convert.ToByte(responses[0].API, 16);
                    applianceResponseData.OpCode = string.IsNullOrEmpty(responses[0].OPCode) ? (byte)0 : Convert.ToByte(responses[0].OPCode, 16);
                    applianceResponseData.PayLoads = DiagUtil.GetBytes(responses[0].Bytes);
                }
            }

            return applianceResponseData;
        }

        public string ProductInfoHeader => LocalizationResource.ProductInfoHeaderText;

        public string FunctionalTestButton => LocalizationResource.FunctionalTestButtonText;

        public string ClearErrorButton => LocalizationResource.ClearErrorButtonText;

        public string ReadErrorButoon => LocalizationResource.ReadErrorButtonText;
    }
}
