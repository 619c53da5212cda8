/*
 * Runs one update operation against a connected appliance or service module and reports the
 * outcome in popups. The constructor stores which operation to run and starts it on a background
 * task. StartProcess sets the page labels and then takes one of two paths: a timer-driven mock, or
 * a check of the service box link followed by a dispatch to one of four flows. Those flows are a
 * setting file download, appliance firmware over HTTP, service module firmware, or an appliance
 * data sync. Download results come back in an UpdateProcessCallback object, which is read after
 * the helper call returns and then passed to the success or failure popup methods; every popup's
 * OK returns to the diagnostic home page. OnDeviceDisconnect lowers _isServiceBoxConnected, which
 * the result popups and the service module wait loop check, and during a firmware download it also
 * tries to reconnect and resume.
 */
using System;
using System.IO;
using Xamarin.Forms;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Controller;
using ServiceApp.Core.Resources.Strings;
using System.Collections.Generic;
using TALVONIA.OpcodesResultData;
using TALVONIA;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    /// <summary>
    /// Each instance runs exactly one operation: StartProcess is private and is called only from
    /// the constructor, so another update needs a new instance.
    /// </summary>
    public class UpdateProgressViewModel : ViewModelBase
    {
        #region private Variables
        /// <summary>
        /// Chooses the labels in PopulatePageDetails, the flow in DoUpdateProcess, the branch in
        /// OnDeviceDisconnect, and the delays and texts in UpdateSuccess and UpdateFailure.
        /// </summary>
        private DiagFunctionality _calledPageName;
        /// <summary>
        /// Handed to the nucleus helper for a download; its result fields are read after the call
        /// returns, and FirmwareUpdateDisconnectHandling passes it again to
        /// ResumeApplianceFirmwareUpdate. ResetCallbackInstance and the catch blocks set it to
        /// null.
        /// </summary>
        private UpdateProcessCallback _updateProcessCallback;
        private const int _maxConnectRetryCount = 3;
        /// <summary>
        /// Counts attempts in RetryConnection and is set back to zero only when a connection is
        /// found.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// In milliseconds; the 2000 default is replaced by the platform's settings file timeout
        /// before the setting file download, which is its only use.
        /// </summary>
        private int timeout = 2000;
        /// <summary>
        /// Ticks left before the mock success popup; StartTimer sets it to 3 before each mock run.
        /// </summary>
        private int _connectTimeout = 3;
        /// <summary>
        /// Lowered by OnDeviceDisconnect and raised again after a successful firmware reconnect;
        /// UpdateSuccess, UpdateFailure and the service module wait loop read it to decide whether
        /// to go on.
        /// </summary>
        private bool _isServiceBoxConnected = false;

        #endregion

        #region public variables

        #endregion

        #region constructor
        public UpdateProgressViewModel(DiagFunctionality pageName)
        {
            // Starts true; StartProcess checks the live link itself, and only OnDeviceDisconnect
            // lowers this flag.
            _isServiceBoxConnected = true;
            _calledPageName = pageName;
            // The task from Task.Run is not kept, so the constructor returns before any work is
            // done and nothing awaits StartProcess or sees its exceptions.
            Task.Run(async () => await StartProcess());
        }
        #endregion

        #region public properties
        /// <summary>
        /// Title text; PopulatePageDetails sets it per operation.
        /// </summary>
        public string DeviceConnectLabel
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
        /// Subtitle text; set to the connecting text first and replaced for the service module
        /// update.
        /// </summary>
        public string ConnectingLabel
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
        public string Status
        {
            get
            {
                return GetValue<string>();
            }
            set { SetValue(value); }
        }
        /// <summary>
        /// Written only on the mock path: DemoStartPercent followed by " %", then twice that value
        /// on every timer tick.
        /// </summary>
        public string ProgressPercentage
        {
            get
            {
                return GetValue<string>();
            }
            set { SetValue(value); }
        }
        /// <summary>
        /// Holds TotalBinFileSize from the firmware record and is set before the HTTP download
        /// starts.
        /// </summary>
        public double FirmwareFileSize
        {
            get
            {
                return GetValue<double>();
            }
            set { SetValue(value); }
        }

        /// <summary>
        /// Read-only; returns an empty string when AppIdent or its ModelName is null.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                if (AppState.AppIdent != null && AppState.AppIdent.ModelName != null)
                {
                    return AppState.AppIdent.ModelName;
                }
                return "";
            }
        }
        #endregion
        /// <summary>
        /// The flag is cleared first, so any result popup or service module wait still pending sees
        /// the lost link. Setting and appliance data updates then show a disconnect warning,
        /// appliance firmware tries cancel, reconnect and resume, and the service module update
        /// shows its own warning. Other values change only the flag.
        /// </summary>
        public void OnDeviceDisconnect(object sender, EventArgs e)
        {
            _isServiceBoxConnected = false;
            AppFactory.Resolve<ILoggerService>().LogInfo("UpdateProgressViewModel - OnDeviceDisconnect Event Raised - Device Disconnected");
            switch (_calledPageName)
            {
                case DiagFunctionality.SettingProgress:
                case DiagFunctionality.ApplianceDataUpdate:
                    DeviceDisconnected(LocalizationResource.DeviceDisConnection);
                    break;

                case DiagFunctionality.FirmwareProgress:
                    FirmwareUpdateDisconnectHandling();
                    break;

                case DiagFunctionality.ServiceModuleUpdateProgress:
                    ServiceModuleConnectionCheck();
                    break;
                default:
                    break;
            }
        }

        #region Private methods

        /// <summary>
        /// async void, so callers go on at once and cannot await it. The method drops the callback,
        /// closes all open popups, then shows a warning whose OK goes to diagnostic home; if any
        /// step throws, the warning is tried once more from the catch.
        /// </summary>
        private async void DeviceDisconnected(string errorText)
        {
            try
            {
                ResetCallbackInstance();
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
                });
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, errorText, OkClick, true);
                });
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("UpdateProgressViewModel::DeviceDisconnected - Error", ex);
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, errorText, OkClick, true);
                });
            }
        }
        /// <summary>
        /// Allows up to _maxConnectRetryCount attempts. Trace for three failures: a 10 s first
        /// wait, then each failed pass scans and waits another 10 s, so false comes back after at
        /// least 40 s. An exception anywhere also ends in false.
        /// </summary>
        private async Task<bool> RetryConnection()
        {
            try
            {
                //wait for 10seconds before initiate connection
                await Task.Delay(TimeSpan.FromSeconds(10));
                while (_retryCount < _maxConnectRetryCount)
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("RetryConnection Count : " + _retryCount);
                    IServiceModuleComm serviceBoxComm = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);
                    // The handler is attached at the start of each pass and removed before the
                    // next pass or before returning true.
                    serviceBoxComm.ServiceBoxCollectionChanged += OnServiceBoxCollectionChanged;

                    if (serviceBoxComm.IsConnected())
                    {
                        AppFactory.Resolve<ILoggerService>().LogInfo("RetryConnection Service Module connected ");
                        // Zeroing here gives the next call its full number of attempts.
                        _retryCount = 0;
                        try
                        {
                            serviceBoxComm.ServiceBoxCollectionChanged -= OnServiceBoxCollectionChanged;
                        }
                        catch (Exception ex)
                        {
                            AppFactory.Resolve<ILoggerService>().LogError("RetryConnection(), Exception - ServiceBoxCollectionChanged deregister error..", ex);
                        }
                        return true;
                    }

                    AppFactory.Resolve<ILoggerService>().LogInfo("Service Module not connected : calling scan method ");
                    // The scan result is only logged; IsConnected on the next pass decides whether
                    // the link is back.
                    bool result = await ScanServiceModule();
                    AppFactory.Resolve<ILoggerService>().LogInfo("Service Module Connected Status : " + result);

                    // wait 10seconds after calling connect method
                    await Task.Delay(TimeSpan.FromSeconds(10));
                    _retryCount += 1;
                    serviceBoxComm.ServiceBoxCollectionChanged -= OnServiceBoxCollectionChanged;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("RetryConnection(), Exception", ex);
            }

            return false;
        }

        /// <summary>
        /// Order: labels first, then either the mock timer or a live link check, then the real
        /// flow. The mock path never contacts the device.
        /// </summary>
        private async Task StartProcess()
        {
            PopulatePageDetails();
            // To send mock data
            if (Settings.UseMockServiceLib)
            {
               // Only the setting and firmware pages show a progress percentage in the mock.
               if (_calledPageName == DiagFunctionality.SettingProgress || _calledPageName == DiagFunctionality.FirmwareProgress)
               {
                   ProgressPercentage = Constants.DemoStartPercent + " %";
               }
               // The timer raises the mock success popup after three one-second ticks; returning
               // here skips the link check and the real flow.
               StartTimer();
               return;
            }

            // To handle service module not connected scenario.
            if (!AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
            {
                // Logged with a null exception, then the disconnect warning is shown and no update
                // starts.
                AppFactory.Resolve<ILoggerService>().LogError("UpdateProgressViewModel::DeviceDisconnected - Error", null);
                DeviceDisconnected(LocalizationResource.DeviceDisConnection);
                return;
            }

            // Runs only when the service box reports itself connected at this moment.
            await DoUpdateProcess();
        }

        /// <summary>
        /// Sets the labels only; it does not start any work.
        /// </summary>
        private void PopulatePageDetails()
        {
            ConnectingLabel = LocalizationResource.ConnectingLabelText;
            switch (_calledPageName)
            {
                case DiagFunctionality.SettingProgress:
                    DeviceConnectLabel = LocalizationResource.SettingUpdateTitle;
                    break;

                case DiagFunctionality.FirmwareProgress:
                    DeviceConnectLabel = LocalizationResource.FirmwareUpdateTitle;
                    break;
                case DiagFunctionality.ServiceModuleUpdateProgress:
                    DeviceConnectLabel = LocalizationResource.ServiceModuleFirmwareUpdateTitle;
                    ConnectingLabel = LocalizationResource.ServiceModuleUpdatePleaseWaitMessage;
                    break;
                case DiagFunctionality.ApplianceDataUpdate:
                    DeviceConnectLabel = LocalizationResource.ApplianceDataUpdate;
                    break;
                default:
                    AppFactory.Resolve<ILoggerService>().LogError("DoUpdateProcess - Unhandled pagename : " + _calledPageName, null);
                    break;
            }
        }

        /// <summary>
        /// Each flow shows its own result popup; an unknown value is only logged, so no popup
        /// appears and the page stays open.
        /// </summary>
        private async Task DoUpdateProcess()
        {
            switch (_calledPageName)
            {
                case DiagFunctionality.SettingProgress:
                    await SettingFileUpdateProcess();
                    break;

                case DiagFunctionality.FirmwareProgress:
                    await FirmwareFileUpdateProcess();
                    break;

                case DiagFunctionality.ServiceModuleUpdateProgress:
                    await ServiceModuleFirmwareUpdate();
                    break;

                case DiagFunctionality.ApplianceDataUpdate:
                    await SyncSerialNumber();
                    break;

                default:
                    AppFactory.Resolve<ILoggerService>().LogError("DoUpdateProcess - Unhandled pagename : " + _calledPageName, null);
                    break;
            }
        }

        private async Task SettingFileUpdateProcess()
        {
            // Created before the try so the download can report into it; the catch sets it back to
            // null.
            _updateProcessCallback = new UpdateProcessCallback(this);
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("SettingFileUpdate Process Started");
                // The nucleus helper performs the actual transfer; the cast assumes this handler
                // type.
                INucleusHelper service = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

                //To avoid time-out error setting timeout value 
                timeout = AppFactory.Resolve<IPlatformService>().GetSettingsFileTimeout();

                AppFactory.Resolve<ILoggerService>().LogInfo("Setting file WRITE_DATA Time out value (ms) =" + timeout);

                // The stored setting file path, its file name and the "SF" tag are passed to
                // GetCurrentFilePath to get the file to send.
                string filePath = AppFactory.Resolve<IPlatformService>().GetCurrentFilePath(AppState.AppIdent.SettingFilePath,
                    Path.GetFileName(AppState.AppIdent.SettingFilePath), "SF");
                // Awaited, so SFDownloadState is read only after the helper has finished with the
                // callback.
                await service.SettingFileDownload(_updateProcessCallback, filePath, Constants.NucleusPlatformACUTarget, timeout);
                AppFactory.Resolve<ILoggerService>().LogInfo("SettingFileUpdate Process Completed");
                SettingFileUpdateResult(_updateProcessCallback);
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("UpdateProgressViewModel::SettingFileUpdateProcess()," +
                    "  Exception", ex);
                _updateProcessCallback = null;
                // Any exception ends in the failure popup; for settings UpdateFailure drops the
                // "Error" text.
                UpdateFailure("Error");
            }
        }

        /// <summary>
        /// The state checked here was written into the callback during the awaited download.
        /// </summary>
        private void SettingFileUpdateResult(UpdateProcessCallback settingFileDownloadData)
        {
            var result = settingFileDownloadData.SFDownloadState;
            // Either a completed write or a completed download counts as success; every other state
            // is reported with its enum name.
            if (result == SFDownloadState.WRITE_DATA_COMPLETE || result == SFDownloadState.DOWNLOAD_COMPLETE)
            {
                UpdateSuccess();
            }
            else
            {
                UpdateFailure(settingFileDownloadData.SFDownloadState.ToString());
            }
        }

        private async Task FirmwareFileUpdateProcess()
        {
            try
            {
                // Same lookup as for the setting file, tagged "FW" for the firmware file.
                string filePath = AppFactory.Resolve<IPlatformService>().GetCurrentFilePath(AppState.AppIdent.FirmwareFilePath,
                    Path.GetFileName(AppState.AppIdent.FirmwareFilePath), "FW");
                FirmwareUpdateRecord firmwareUpdateRecord = AppFactory.Resolve<IPlatformService>().GetFirmwareFileDetails(filePath, Constants.FirmwareBinFormate);
                // With no record, the failure popup shows the firmware failed text plus this
                // message and the path, because UpdateFailure keeps the detail for firmware.
                if (firmwareUpdateRecord == null)
                {
                    UpdateFailure("FirmwareFileUpdateProcess - Failed. No firmware update file found. FilePath - " + filePath);
                    return;
                }
                FirmwareFileSize = firmwareUpdateRecord.TotalBinFileSize;
                // CRC and start address are logged in hex with the "X" format; for example 255 is
                // written as FF.
                AppFactory.Resolve<ILoggerService>().LogInfo("FirmwareUpdate File CRC : " + firmwareUpdateRecord.CRC32.ToString("X") + " Start Address : " + firmwareUpdateRecord.StartAddress.ToString("X") + " FileSize : " + firmwareUpdateRecord.TotalBinFileSize);



                string serviceBoxIPAddress = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).GetConnectedServiceBoxIPAddress();
                // A missing service box IP is reported through ServiceModuleUpdateFailed, so the
                // popup text is just "Failed".
                if (string.IsNullOrEmpty(serviceBoxIPAddress))
                {
                    await ServiceModuleUpdateFailed("Failed");
                    AppFactory.Resolve<ILoggerService>().LogInfo("FirmwareFileUpdateProcess::ServiceBoxIP Address NULL : ");
                    return;
                }
                // StartWebService serves the binary's folder to the service box. The prefix it
                // returns is joined to the file name without adding a separator, and the result is
                // the URL the appliance downloads from.
                string baseUrl = AppFactory.Resolve<IPlatformService>().StartWebService(Path.GetDirectoryName(firmwareUpdateRecord.BinaryFilePath), serviceBoxIPAddress) + Path.GetFileName(firmwareUpdateRecord.BinaryFilePath);
                AppFactory.Resolve<ILoggerService>().LogInfo("FirmwareFileUpdateProcess url: " + baseUrl);


                INucleusHelper service = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

                // Created only after all checks pass; the early returns above leave the field
                // unchanged.
                _updateProcessCallback = new UpdateProcessCallback(this);

                // Passes the URL, the record's CRC32 and start address, the ACU target, block
                // erase and a fixed 1024.
                await service.FirmwareDownloadViaHTTP(_updateProcessCallback, baseUrl,
                    firmwareUpdateRecord.CRC32, Constants.NucleusPlatformACUTarget,
                    TALVONIA.OpcodesResultData.EraseTypes.BlockErase,
                    firmwareUpdateRecord.StartAddress, 1024);

                AppFactory.Resolve<ILoggerService>().LogInfo("Firmware Update Completed");
                // Runs only after the awaited HTTP download returns; a disconnect during it goes
                // through OnDeviceDisconnect instead.
                FirmwareUpdateResult(_updateProcessCallback);
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(
                    "UpdateProgressViewModel::FirmwareFileUpdateProcess()," +
                    "  Exception ", ex);
                _updateProcessCallback = null;
                UpdateFailure("Error");
            }
        }

        /// <summary>
        /// Only a result of 0 counts as success; any other value is logged and shown as the
        /// appliance response error.
        /// </summary>
        private void FirmwareUpdateResult(UpdateProcessCallback firmwareUpdateResult)
        {
            int firmFileDownloadResult = firmwareUpdateResult.FirmFileDownloadResult;

            if (firmFileDownloadResult == 0) // 0 - Success 
            {
                UpdateSuccess();
            }
            else
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("The result value is not handled" +
                    " in the application - HttpFirmwareDownloadProgressArgs.Result value is - " +
                    firmwareUpdateResult.FirmFileDownloadResult);
                UpdateACUFirmwareUpdateState();
            }
        }

        /// <summary>
        /// async void, started from OnDeviceDisconnect. Steps in order: cancel the HTTP download,
        /// retry the link, then resume on the appliance.
        /// </summary>
        private async void FirmwareUpdateDisconnectHandling()
        {
            try
            {
                INucleusHelper nucleusHanlder = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);
                AppFactory.Resolve<ILoggerService>().LogInfo("Calling CancelFirmwareDownloadViaHTTP");
                await nucleusHanlder.CancelFirmwareDownloadViaHTTP(Constants.NucleusPlatformACUTarget);
                bool isReconnected = await RetryConnection();
                // if reconnection fails then show popup state
                if (!isReconnected)
                {
                    // If the link cannot be restored, the firmware-specific disconnect message is
                    // shown and nothing resumes.
                    DeviceDisconnected(LocalizationResource.ACUFirmUpdateDisconnectFailedMessage);
                    return;
                }
                // Raising the flag again lets the success or failure popup of the resumed update
                // appear.
                _isServiceBoxConnected = true;
                //if disconnection state handled, the call resume from appliance.
                AppFactory.Resolve<ILoggerService>().LogInfo("Calling ResumeApplianceFirmwareUpdate()");
                // Resumes with whatever callback object _updateProcessCallback holds at this
                // point.
                await nucleusHanlder.ResumeApplianceFirmwareUpdate(_updateProcessCallback);

            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("UpdateProgressViewModel::FirmwareUpdateDisconnectHandling()," +
                      "  Exception ", ex);
                _updateProcessCallback = null;
                UpdateFailure("Error");
            }
        }

        /// <summary>
        /// async void; called from the two result methods. Steps: drop the callback and wait the
        /// configured seconds (the settings value for the setting page, the firmware value
        /// otherwise). If the live link is gone, it stops silently. Otherwise it reads the new part
        /// number from the ACU and shows the popup only if the disconnect flag is still clear.
        /// </summary>
        public async void UpdateSuccess()
        {
            ResetCallbackInstance();
            if (_calledPageName == DiagFunctionality.SettingProgress)
            {
                await Task.Delay(TimeSpan.FromSeconds(Settings.ACUSettingsUpdateSuccessDelaySeconds));
            }
            else
            {
                await Task.Delay(TimeSpan.FromSeconds(Settings.ACUFirmwareSuccessDelaySeconds));
            }
            if (!AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("UpdateProgressViewModel::UpdateSuccess - Device Disconnected");
                return;
            }

            // The project index sent with the version query: "FE" after a setting file update, "0"
            // otherwise.
            string projectIndexValueByte = _calledPageName == DiagFunctionality.SettingProgress ? "FE" : "0";
            string currentPartnumber = await GetPartNumberFromACU(projectIndexValueByte);
            AppFactory.Resolve<ILoggerService>().LogInfo("UpdateProgressViewModel::UpdateSuccess(), Successfully updated the file. New Version - " + currentPartnumber);
            // The message is the success text, two line breaks, the updated part number label, " :
            // " and the part number, for example "<success text>⏎⏎<label> : <part number>".
            string newVersionLabelText = System.Environment.NewLine + System.Environment.NewLine + LocalizationResource.UpdatedPartNumberText + " : ";
            string operationText = LocalizationResource.SettingUpdateSuccessText;
            if (_calledPageName == DiagFunctionality.FirmwareProgress)
            {
                operationText = LocalizationResource.FirmwareUpdateSuccessText;
            }

            operationText = operationText + newVersionLabelText + currentPartnumber;
            if (_isServiceBoxConnected)
            {
                // Not awaited; the method ends once the popup is queued on the main thread.
                AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
                {
                    AppFactory.Resolve<IPopupService>().ShowSuccess(LocalizationResource.OperationSuccessText, operationText, OkClick);
                });
            }
        }

        /// <summary>
        /// async void. It uses the same delay choice and the same two connection checks as
        /// UpdateSuccess, so a failure while disconnected shows no popup.
        /// </summary>
        public async void UpdateFailure(string errorMsg)
        {

            ResetCallbackInstance();

            if (_calledPageName == DiagFunctionality.SettingProgress)
            {
                await Task.Delay(TimeSpan.FromSeconds(Settings.ACUSettingsUpdateSuccessDelaySeconds));
                // Setting failures drop the detail, so a state name from SettingFileUpdateResult
                // never reaches the popup.
                errorMsg = string.Empty;
            }
            else
            {
                await Task.Delay(TimeSpan.FromSeconds(Settings.ACUFirmwareSuccessDelaySeconds));
            }

            if (!AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("UpdateProgressViewModel::UpdateFailure - Device Disconnected");
                return;
            }

            AppFactory.Resolve<ILoggerService>().LogInfo("UpdateProgressViewModel::UpdateFailure(), Failed to update the file");
            string operationText = LocalizationResource.SettingUpdateFailedText;
            if (_calledPageName == DiagFunctionality.FirmwareProgress)
            {
                operationText = LocalizationResource.FirmwareUpdateFailedText;
            }
            if (_isServiceBoxConnected)
            {
                AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
                {
                    // With no detail the popup shows only the operation text; otherwise it shows
                    // operation text, "-" and the detail, for example "<firmware failed
                    // text>-Error".
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.OperationFailedText, operationText, OkClick);
                    }
                    else
                    {
                        AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.OperationFailedText, operationText + "-" + errorMsg, OkClick);
                    }
                });
            }
        }

        /// <summary>
        /// Used for any nonzero firmware result; the popup detail is the localized appliance
        /// response error.
        /// </summary>
        public void UpdateACUFirmwareUpdateState()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Firmware Update Failed. Irrelavant progress code from appliance");
            UpdateFailure(LocalizationResource.ApplianceResponseError);
        }

        /// <summary>
        /// The OK action of every popup in this class: it leaves this page and returns to
        /// diagnostic home.
        /// </summary>
        private void OkClick()
        {
            AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
        }

        /// <summary>
        /// Retries only on a "TIMEOUT" reply. Trace: count starts at 1, and each timeout waits 2 s
        /// and adds one, so after the fourth timeout count is 5, the loop ends and "TIMEOUT" is
        /// returned. That means at most four queries and 8 s of waiting. Any other text, including
        /// the no-response message, comes back at once.
        /// </summary>
        private async Task<string> GetPartNumberFromACU(string projectIndexValueByte)
        {
            // The do-while runs at least once, so this starting value is always replaced before it
            // is checked.
            string partnumberFromAppliance = "TIMEOUT";
            int count = 1;
            do
            {
                partnumberFromAppliance = await GetCurrentPartNumberFromAppliance(projectIndexValueByte);
                AppFactory.Resolve<ILoggerService>().LogInfo("GetPartNumberFromACU() -- Retry - " + count + "  - Result -- " + partnumberFromAppliance);
                // Compared after ToUpperInvariant, so any casing of timeout counts.
                if (partnumberFromAppliance.ToUpperInvariant() == "TIMEOUT")
                {
                    await Task.Delay(2000);
                    count++;
                    continue;
                }
                else
                {
                    return partnumberFromAppliance;
                }
            } while (count != 5);
            return partnumberFromAppliance;
        }

        /// <summary>
        /// The query goes to the ACU target with "0" and the given index. A null reply gives the
        /// localized no-response text.
        /// </summary>
        private async Task<string> GetCurrentPartNumberFromAppliance(string projectIndexValueByte)
        {
            string currentPartnumber = LocalizationResource.NoResponseFromApplianceTextMessage;

            ProjectData projectModel = await DiagSequenceController.GetApplianceVersion(Constants.NucleusPlatformACUTarget,
            "0", projectIndexValueByte);

            if (projectModel != null)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Get Version Details: " + projectModel.ProjectReleaseNumber + " Request Result : " + projectModel.RequestResult);
                // An empty release number falls back to RequestResult's string form; otherwise NUL
                // characters are removed, for example "ABC\0\0" becomes "ABC".
                currentPartnumber = string.IsNullOrEmpty(projectModel.ProjectReleaseNumber) ? projectModel.RequestResult.ToString() : projectModel.ProjectReleaseNumber.Replace("\0", "").ToString();
            }
            return currentPartnumber;
        }
        #endregion


        #region clean-up
        /// <summary>
        /// Clears only this field; a helper that already received the object keeps its own
        /// reference.
        /// </summary>
        private void ResetCallbackInstance()
        {
            _updateProcessCallback = null;
        }
        #endregion


        #region ServiceModule Methods
        /// <summary>
        /// Flow: load the firmware record from the database, build the local path, serve it over
        /// the local web service, ask the service box to fetch it, then wait and check the result.
        /// </summary>
        private async Task ServiceModuleFirmwareUpdate()
        {
            // Only the first record in the list is used.
            List<ServiceFirmupdateWallet> firmwareUpdateRecord = await AppFactory.GetDb().GetFirmwareFileDetails();
            if ((firmwareUpdateRecord == null) || (firmwareUpdateRecord.Count <= 0))
            {
                await ServiceModuleUpdateFailed("Record not found in ServiceModuleFirmwareWallet");
                return;
            }
            if (string.IsNullOrEmpty(firmwareUpdateRecord[0].LocalPath) || string.IsNullOrEmpty(firmwareUpdateRecord[0].FileName))
            {
                await ServiceModuleUpdateFailed("ServiceModuleFirmwareWallet localpath / filename empty");
                return;
            }

            // The "SM" tag is passed to GetCurrentFilePath with the record's path and file name.
            string filePath = AppFactory.Resolve<IPlatformService>().GetCurrentFilePath(firmwareUpdateRecord[0].LocalPath,
                firmwareUpdateRecord[0].FileName, "SM");

            string serviceBoxIPAddress = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).GetConnectedServiceBoxIPAddress();
            if (string.IsNullOrEmpty(serviceBoxIPAddress))
            {
                await ServiceModuleUpdateFailed("Failed");
                AppFactory.Resolve<ILoggerService>().LogInfo("ServiceModuleFirmwareUpdate::ServiceBoxIP Address NULL : ");
                return;
            }

            // Started after the IP check and before the try; the finally stops it on every exit
            // from the try.
            string serviceModuleDownloadPath = AppFactory.Resolve<IPlatformService>().StartWebService(Path.GetDirectoryName(filePath), serviceBoxIPAddress);
            try
            {
                string crcValue = firmwareUpdateRecord[0].CRCHex;
                serviceModuleDownloadPath += firmwareUpdateRecord[0].FileName;
                AppFactory.Resolve<ILoggerService>().LogInfo("ServiceModuleFirmwareUpdate:: url : " + serviceModuleDownloadPath);
                if (string.IsNullOrEmpty(serviceModuleDownloadPath))
                {
                    await ServiceModuleUpdateFailed("Webserver URl is empty");
                    return;
                }
                // Returns a bool at once; false gives the generic service module failure popup.
                var statusReturnValue = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).UpdateServiceModFirmware(crcValue, serviceModuleDownloadPath);
                AppFactory.Resolve<ILoggerService>().LogInfo("ServiceModuleFirmwareUpdate::comm return value : " + statusReturnValue);
                if (!statusReturnValue)
                {
                    AppFactory.Resolve<ILoggerService>().LogError("UpdateServiceModFirmware failed", null);
                    await ServiceModuleUpdateFailed();
                    return;
                }
                AppFactory.Resolve<ILoggerService>().LogInfo("Service module firmware update Inprogress");
                // Wait loop: each pass checks the disconnect flag, counts one, then sleeps 1 s.
                // With a timeout setting of 5, passes 1 to 4 each sleep and the fifth pass hands
                // off, about 4 s in all. A disconnect returns silently because OnDeviceDisconnect
                // has already shown a warning.
                int waitCount = 0;
                while (true)
                {
                    if (!_isServiceBoxConnected) return;
                    waitCount += 1;
                    if (waitCount >= Settings.ServiceModuleFirmwareUpdateTimeout)
                    {
                        // Not awaited (async void), so this method returns and the finally stops
                        // the web service while the status check is still in its 10 s wait.
                        ServiceModuleUpdateStatus();
                        return;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("UpdateServiceModFirmware Error", ex);
                await ServiceModuleUpdateFailed();
            }
            finally
            {
                AppFactory.Resolve<IPlatformService>().StopWebService();
            }
        }
        /// <summary>
        /// The version is read only for the log, and only while the link is up; the popup text is
        /// fixed.
        /// </summary>
        private void ServiceModuleUpdateSuccess()
        {
            string serviceModuleFWVersion = "";
            if (AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
            {
                serviceModuleFWVersion = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).GetFirmwareVersionDetails();
                AppFactory.Resolve<ILoggerService>().LogInfo("Updated Service Module version : " + serviceModuleFWVersion);
            }



            string operationText = LocalizationResource.ServiceModuleUpdateSuccessMessage;
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
            {
                AppFactory.Resolve<IPopupService>().ShowSuccess(LocalizationResource.OperationSuccessText, operationText, OkClick);
            });
        }
        /// <summary>
        /// An empty errorMsg uses the localized failure message; any other text becomes the whole
        /// popup text. Open popups are closed before the error shows, and each main-thread call is
        /// awaited in turn. Unlike UpdateFailure, there is no delay and no connection check.
        /// </summary>
        private async Task ServiceModuleUpdateFailed(string errorMsg = "")
        {
            string operationText = string.IsNullOrEmpty(errorMsg) ? LocalizationResource.ServiceModuleUpdateFailedMessage : errorMsg;
            AppFactory.Resolve<ILoggerService>().LogInfo("ServiceModuleUpdateFailed : " + errorMsg);
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
           {
               await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
           });
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.OperationFailedText, operationText, OkClick);
            });
        }
        /// <summary>
        /// async void: waits 10 s, then asks whether the module still needs an update; true means
        /// the new firmware did not take, so failure is shown, otherwise success.
        /// </summary>
        private async void ServiceModuleUpdateStatus()
        {
            await Task.Delay(TimeSpan.FromSeconds(10));
            if (await IsServiceModuleUpdateRequired())
            {
                await ServiceModuleUpdateFailed();
            }
            else
            {
                ServiceModuleUpdateSuccess();
            }
        }
        /// <summary>
        /// Neither main-thread call is awaited, so closing the popups and showing the warning are
        /// queued one after the other.
        /// </summary>
        private void ServiceModuleConnectionCheck()
        {
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
            });
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.SMDisconnectWhileFirmwareUpdateText, OkClick, true);
            });
        }
        #endregion

        #region // ApplianceDataUpdate - Sync Serial Number between Media Converter, HMI and ACU

        /// <summary>
        /// The HMI is written first (with the MHI target constant), then the ACU. Both writes are
        /// tried whatever the first result is, and both results go into one popup.
        /// </summary>
        private async Task SyncSerialNumber()
        {
            string modelNumber = AppState.AppIdent.ApplianceData.ApplianceModelNumber;
            string serialNumber = AppState.AppIdent.ApplianceData.ApplianceSerialNumber;
            bool HMIUpdate = await DiagSequenceController.SetApplianceData(modelNumber, serialNumber,
                            AppState.AppIdent.ApplianceData.NumberOfBoards, Constants.NucleusPlatformMHITarget);

            AppFactory.Resolve<ILoggerService>().LogInfo("Appliance data update - TALVONIA Result HMIUpdate : " + HMIUpdate);
            //3.Sync - serial number with Appliance
            bool ACUUpdate = await DiagSequenceController.SetApplianceData(modelNumber, serialNumber,
                            AppState.AppIdent.ApplianceData.NumberOfBoards, Constants.NucleusPlatformACUTarget);
            AppFactory.Resolve<ILoggerService>().LogInfo("Appliance data update - TALVONIA Result ACUUpdate : " + ACUUpdate);
            MultipleResultPopupViewModel viewModel = PopulateResultData(ACUUpdate, HMIUpdate);
            SyncSerialNumberUpdateResult(viewModel);
        }

        /// <summary>
        /// Row one is the ACU and row two the HMI; each gets a success or error icon and the
        /// success or failed text.
        /// </summary>
        private MultipleResultPopupViewModel PopulateResultData(bool ACUUpdate, bool HMIUpdate)
        {
            MultipleResultPopupViewModel viewModel = new MultipleResultPopupViewModel();

            viewModel.Title = LocalizationResource.ApplianceDataUpdate;
            viewModel.OkCallBack = OkClick;
            viewModel.FirstImageName = ACUUpdate ? "status_success.png" : "status_error.png";
            viewModel.SecondImageName = HMIUpdate ? "status_success.png" : "status_error.png";

            var ACUStatus = ACUUpdate ? LocalizationResource.SuccessButtonText : LocalizationResource.OperationFailedText;
            var mhiStatus = HMIUpdate ? LocalizationResource.SuccessButtonText : LocalizationResource.OperationFailedText;
            viewModel.FirstLabelNameText = LocalizationResource.ACUUpdateText;
            viewModel.FirstLabelTextValue = ACUStatus;
            viewModel.SecondLabelNameText = LocalizationResource.HMIUpdateText;
            viewModel.SecondLabelTextValue = mhiStatus;
            return viewModel;
        }

        /// <summary>
        /// Public, and also used by the mock; it only queues the popup on the main thread.
        /// </summary>
        public void SyncSerialNumberUpdateResult(MultipleResultPopupViewModel resultViewModel)
        {
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
            {
                AppFactory.Resolve<IPopupService>().ShowApplianceDataUpdateResultPopup(resultViewModel);
            });
        }
        #endregion
        #region Mock Service Test
        /// <summary>
        /// Xamarin.Forms' Device.StartTimer repeats while the callback returns true; virtual so
        /// subclasses can replace the timer.
        /// </summary>
        protected virtual void StartTimer()
        {
            _connectTimeout = 3;
            Device.StartTimer(TimeSpan.FromSeconds(1), TimerElapsed);
        }
        protected virtual bool TimerElapsed()
        {
            return OnTimedEvent();
        }
        /// <summary>
        /// Trace from 3: tick one leaves 2 and sets progress, tick two leaves 1, tick three reaches
        /// 0, shows the mock success popup and returns false to stop the timer.
        /// </summary>
        private bool OnTimedEvent()
        {
            if (--_connectTimeout == 0)
            {
                // Test successful connection
                UpdateSuccessMockTest();
                return false;
            }

            if (_calledPageName == DiagFunctionality.SettingProgress || _calledPageName == DiagFunctionality.FirmwareProgress)
            {
                ProgressPercentage = Constants.DemoStartPercent * 2 + " %";
            }
            return true;
        }
        /// <summary>
        /// Builds the mock message from the new part numbers stored in AppIdent. The appliance data
        /// page gets the two-row popup with both rows marked successful. An unknown page is logged
        /// and still gets a success popup with empty text.
        /// </summary>
        public void UpdateSuccessMockTest()
        {
            string operationText = "";
            string newVersionLabelText = System.Environment.NewLine + System.Environment.NewLine + LocalizationResource.NewVersionLabelText + "  ";
            MultipleResultPopupViewModel viewModel = new MultipleResultPopupViewModel();
            switch (_calledPageName)
            {
                case DiagFunctionality.SettingProgress:
                    operationText = LocalizationResource.SettingUpdateSuccessText + newVersionLabelText + AppState.AppIdent.SettingFileNewPartNumber;
                    break;

                case DiagFunctionality.FirmwareProgress:
                    operationText = LocalizationResource.FirmwareUpdateSuccessText + newVersionLabelText + AppState.AppIdent.FirmwareFileNewPartNumber;
                    break;
                case DiagFunctionality.ServiceModuleUpdateProgress:
                    operationText = LocalizationResource.ServiceModuleUpdateSuccessMessage;
                    break;
                case DiagFunctionality.ApplianceDataUpdate:
                    viewModel = PopulateResultData(true, true);
                    break;

                default:
                    AppFactory.Resolve<ILoggerService>().LogError("UpdateSuccessMockTest - Unhandled pagename : " + _calledPageName, null);
                    break;
            }
            if (_calledPageName == DiagFunctionality.ApplianceDataUpdate)
            {
                SyncSerialNumberUpdateResult(viewModel);
            }
            else
            {
                AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
                {
                    AppFactory.Resolve<IPopupService>().ShowSuccess(LocalizationResource.OperationSuccessText, operationText, OkClick);
                });
            }
        }
        #endregion
    }
}
