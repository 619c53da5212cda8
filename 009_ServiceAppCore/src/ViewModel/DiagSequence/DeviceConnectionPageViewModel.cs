  /*
   * Waits for the service box to connect, then sends the user to the page for the functionality
   * that opened this view. The constructor subscribes to box collection changes and calls Scan.
   * Scan starts a background polling loop and then awaits the module scan. The loop checks the
   * connection once a second and counts down _connectTimeout. On connection it checks whether a
   * service module update is needed and, if so, offers an update popup. Otherwise it loads the
   * test script or reads appliance versions into shared AppState and AppFactory.DiagObj, then
   * navigates on the main thread, removing this page from history.
   */
  using System;
using System.Threading.Tasks;
using TALVONIA;
using ServiceApp.Core.Common;
using ServiceApp.Core.Controller;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.ViewModel.DiagSequence;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    /// <summary>
    /// Built with the functionality that asked for a device connection; that value picks the load
    /// path once connected and is handed to the error page on timeout.
    /// </summary>
    public class DeviceConnectionPageViewModel : ViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Obtained from AppFactory in the constructor and used only by ParseJsonFile to read the
        /// test script.
        /// </summary>
        private IScriptParser _parser;

        /// <summary>
        /// Requested functionality; ShowNextPage, NextPageIdentification, LoadUpdatePagesDetails,
        /// ReadFileAndPopulateVersion and GetCurrentPartNumberFromAppliance all branch on it.
        /// </summary>
        private DiagFunctionality _calledPageName;

        private static object _lock = new object();

        /// <summary>
        /// Remaining connection checks, decremented once per pass of OnTimedEvent and never reset,
        /// so every run of the loop on this instance shares one countdown.
        /// </summary>
        private int _connectTimeout = Settings.ServiceModuleConnectTimeout;
        #endregion

        #region Constructor
        public DeviceConnectionPageViewModel(DiagFunctionality pageName)
        {
            DeviceConnectLabel = LocalizationResource.DeviceConnectLabelText;
            _calledPageName = pageName;
            _parser = AppFactory.GetScriptParser();
            AppFactory.Resolve<ILoggerService>().LogInfo("DeviceConnectionPageViewModel Called From : " + _calledPageName);
            // Subscribed before Scan runs, so collection changes raised during the scan already
            // reach the handler.
            AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).ServiceBoxCollectionChanged += OnServiceBoxCollectionChanged;
            // Scan is async void, so the constructor returns once the scan reaches its first await
            // while the polling loop keeps running.
            Scan();
        }
        #endregion

        #region Public Variables
        public string DeviceConnectLabel
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ConnectingLabel => LocalizationResource.ConnectingLabelText;

        public string Status
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ModelNumber
        {
            get
            {
                // Yields an empty string rather than null when no ident or model name is loaded
                // yet.
                if (AppState.AppIdent != null && AppState.AppIdent.ModelName != null)
                {
                    return AppState.AppIdent.ModelName;
                }
                return "";
            }
        }
        #endregion

        #region Protected methods
        protected virtual void StartTimer()
        {
            // Runs the polling loop on a thread-pool thread; since OnTimedEvent is async void,
            // this catch only sees exceptions thrown before its first await, and the loop catches
            // later ones itself.
            Task.Run(new Action(() => { try { OnTimedEvent(); } catch (Exception exception) { AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::StartTimer()", exception); } }));
        }

        /// <summary>
        /// Starts the polling loop on the calling thread up to its first await and then reports
        /// true; it shares _connectTimeout with any loop started by StartTimer.
        /// </summary>
        protected virtual bool TimerElapsed()
        {
            OnTimedEvent();
            return true;
        }
        #endregion

        #region Private methods
        private async void OnTimedEvent()
        {
            try
            {
                // Example: with _connectTimeout at 30 and no connection, the pre-decrement gives
                // 29, 28 and so on, reaching zero on the 30th check after 29 one-second delays. A
                // starting value of zero or less never equals zero after decrementing, so the loop
                // then ends only on a connection.
                while (true)
                {
                    var instance = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);

                    if (instance.IsConnected())
                    {
                        // Sent on each successful connection, before the update check and page
                        // routing in ShowNextPage.
                        instance.SendCommandDisableLowPowerMode();

                        // DiagPage only selects the non-error branch of ShowNextPage; the real
                        // destination is chosen later from _calledPageName.
                        await ShowNextPage(PageName.DiagPage);
                        return;
                    }

                    if ((--_connectTimeout) == 0)
                    {
                        await ShowNextPage(PageName.DeviceConnectionErrorPage);
                        return;
                    }

                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception exception)
            {
                AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::OnTimedEvent()", exception);
            }
        }

        /// <summary>
        /// StartTimer runs first so the countdown already runs while ScanServiceModule is awaited;
        /// the scan result is only logged, and navigation is left to the polling loop.
        /// </summary>
        private async void Scan()
        {
            try
            {
                StartTimer();
                var boolScanResult = await ScanServiceModule();
                AppFactory.Resolve<ILoggerService>().LogInfo("Scan(), DeviceConnection Status : "+boolScanResult);
            }
            catch (Exception exception)
            {
                AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::Scan(), Exception : ", exception);
            }
        }

        private async Task ShowNextPage(PageName pageName)
        {
            // The error page receives _calledPageName as its argument, and this page is removed
            // from history so going back skips it.
            if (pageName == PageName.DeviceConnectionErrorPage)
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await ShowPage(pageName, _calledPageName);
                    AppFactory.Resolve<INavigationService>().RemoveDeviceConnectionPageFromHistory();
                });
            }
            else
            {
                // When an update is needed, blocks for 2 seconds and then shows a confirm popup.
                // Its buttons call DoServiceModuleUpdate or CancelServiceModuleUpdate. This page
                // leaves history once the popup call has been awaited.
                if (await IsServiceModuleUpdateRequired())
                {
                    DeviceInitDelay(2000);
                    AppFactory.Resolve<ILoggerService>().LogInfo("DeviceConnectionPageViewModel::ShowNextPage,  IsServiceModuleUpdateRequired - True");
                    await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                    {
                        await AppFactory.Resolve<IPopupService>().ShowServiceModuleUpdateAlert(LocalizationResource.ServiceModuleFirmwareUpdateTitle,
                        LocalizationResource.ServiceModuleUpdateConfirmationMessage, DoServiceModuleUpdate, CancelServiceModuleUpdate);
                        AppFactory.Resolve<INavigationService>().RemoveDeviceConnectionPageFromHistory();
                    });
                }
                else
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("DeviceConnectionPageViewModel::ShowNextPage,  IsServiceModuleUpdateRequired - False");
                    await NextPageIdentification();
                }
            }
        }

        private async Task NextPageIdentification()
        {
            // A functionality outside these four only logs an error, so no navigation happens and
            // the user stays on this page.
            switch (_calledPageName)
            {
                case DiagFunctionality.Diagnosis:
                    await LoadDiagnosisPageDetails(PageName.DiagPage);
                    await Task.FromResult(0);
                    break;
                case DiagFunctionality.SettingFileUpdate:
                case DiagFunctionality.FirmwareFileUpdate:
                    await LoadUpdatePagesDetails();
                    break;
                case DiagFunctionality.ApplianceDataUpdate:
                    await LoadApplianceDataUpdate();
                    break;
                default:
                    AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::NextPageIdentification - Unsupported Functionality type", null);
                    break;
            }
        }

        /// <summary>
        /// Navigates to the requested page only after the test script has been parsed into AppState
        /// and a diagnosis object exists.
        /// </summary>
        private async Task LoadDiagnosisPageDetails(PageName pageName)
        {
            var isParsed = await ParseJsonFile();

            if (!isParsed)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("JSON file parsing error!");
                // On a parse failure the error popup's callback is GoBack, which removes the
                // current page instead of moving forward.
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText,
                                LocalizationResource.TestFileParseErrorMessage, GoBack);
                });
            }
            else
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await ShowPage(pageName, DiagFunctionality.Diagnosis);
                    AppFactory.Resolve<INavigationService>().RemoveDeviceConnectionPageFromHistory();
                });
            }
        }

        /// <summary>
        /// Reads the appliance's current part number first, so the information view opens with
        /// AppState already filled in.
        /// </summary>
        private async Task LoadUpdatePagesDetails()
        {
            bool fileVersionRead = await ReadFileAndPopulateVersion();

            if (!fileVersionRead)
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("Reading local file error!");
                    await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText, LocalizationResource.TestFileParseErrorMessage, GoBack);
                });
            }
            else
            {
                // Maps the functionality to the information view's status, falling back to
                // SettingFileUpdate for any value not listed.
                InfoStatus status = InfoStatus.SettingFileUpdate;
                switch (_calledPageName)
                {
                    case DiagFunctionality.FirmwareFileUpdate:
                        status = InfoStatus.FirmwareFileUpdate;
                        break;
                    case DiagFunctionality.ApplianceDataUpdate:
                        status = InfoStatus.ApplianceDataUpdate;
                        break;
                }

                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await ShowPage(PageName.InformationView, new InformationViewModel(status));
                    AppFactory.Resolve<INavigationService>().RemoveDeviceConnectionPageFromHistory();
                });
            }
        }

        /// <summary>
        /// Same read-then-navigate pattern as LoadUpdatePagesDetails, but opens the appliance data
        /// update page with a new view model.
        /// </summary>
        private async Task LoadApplianceDataUpdate()
        {
            bool fileVersionRead = await ReadFileAndPopulateVersion();

            if (!fileVersionRead)
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("Reading local file error!");
                    await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText, LocalizationResource.TestFileParseErrorMessage, GoBack);
                });
            }
            else
            {
                await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                {
                    await ShowPage(PageName.ApplianceDataUpdatePage, new ApplianceDataUpdatePageViewModel());
                    AppFactory.Resolve<INavigationService>().RemoveDeviceConnectionPageFromHistory();
                });
            }
        }

        private void GoBack()
        {
            AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
        }

        /// <summary>
        /// Returns a task completed through a TaskCompletionSource. It completes after a 1 second
        /// block when a diagnosis object already exists, otherwise from a thread-pool thread once
        /// parsing succeeds or fails.
        /// </summary>
        private Task<bool> ParseJsonFile()
        {
            TaskCompletionSource<bool> taskCompleteSource = new TaskCompletionSource<bool>();

            // AppFactory.DiagObj lives beyond this page, so the script is parsed only while no
            // diagnosis object is held.
            if (AppFactory.DiagObj == null)
            {
                Task.Run(new Action(() =>
                {
                    try
                    {
                        //read the first model type
                        AppState.TestScriptType = _parser.GetModelType(AppState.AppIdent.JsonFilePath);
                        // The model type read from the script picks the parser. NUCLEUS goes to
                        // the SuperNova parser and diagnosis type, any other value to the VSI
                        // ones.
                        if (AppState.TestScriptType.Model == "NUCLEUS")
                        {
                            AppState.SNTestSteps = _parser.SuperNovaParseJson(AppState.AppIdent.JsonFilePath);
                            if (AppState.SNTestSteps.TestData == null)
                            {
                                // A script without TestData becomes an exception so the catch
                                // below reports false.
                                throw new Exception();
                            }
                            AppFactory.DiagObj = DiagFactory.GetInstance(DiagType.SUPERNOVADIAG);
                            AppFactory.DiagObj.SetTestBasedOnLanguage();
                        }
                        else
                        {
                            AppState.VSITestSteps = _parser.VSIParseJson(AppState.AppIdent.JsonFilePath);
                            if (AppState.VSITestSteps.TestData == null)
                            {
                                throw new Exception();
                            }
                            AppFactory.DiagObj = DiagFactory.GetInstance(DiagType.VSIDIAG);
                            AppFactory.DiagObj.SetTestBasedOnLanguage();
                        }
                        // Blocks this worker thread 3 seconds before signalling success to the
                        // awaiting caller.
                        DeviceInitDelay(3000);
                        taskCompleteSource.SetResult(true);
                    }
                    catch (Exception exception)
                    {
                        AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::ParseJsonFile(), Reading Test Script file failed ", exception);
                        // Clearing DiagObj makes the next call parse again instead of taking the
                        // cached branch; SNTestSteps is left unchanged here.
                        AppState.VSITestSteps = null;
                        AppFactory.DiagObj = null;
                        taskCompleteSource.SetResult(false);
                    }
                }));
            }
            else
            {
                DeviceInitDelay(1000);
                taskCompleteSource.SetResult(true);
            }

            return taskCompleteSource.Task;
        }

        /// <summary>
        /// Runs the read on a thread-pool thread and reports through a TaskCompletionSource: false
        /// for an empty file path or any exception, true after the appliance read and a 3 second
        /// block.
        /// </summary>
        private Task<bool> ReadFileAndPopulateVersion()
        {
            TaskCompletionSource<bool> taskCompleteSource = new TaskCompletionSource<bool>();

            Task.Run(async () =>
            {
                try
                {
                    switch (_calledPageName)
                    {
                        case DiagFunctionality.SettingFileUpdate:
                            {
                                // An empty local file path reports false without contacting the
                                // appliance.
                                if (string.IsNullOrEmpty(AppState.AppIdent.SettingFilePath))
                                {
                                    taskCompleteSource.SetResult(false);
                                    return;
                                }

                                // The project index string chosen per functionality is passed
                                // straight to GetCurrentPartNumberFromAppliance, which forwards it
                                // to the controller.
                                await GetCurrentPartNumberFromAppliance("FE");
                                DeviceInitDelay(3000);
                                taskCompleteSource.SetResult(true);
                            }
                            break;
                        case DiagFunctionality.FirmwareFileUpdate:
                            {
                                if (string.IsNullOrEmpty(AppState.AppIdent.FirmwareFilePath))
                                {
                                    taskCompleteSource.SetResult(false);
                                    return;
                                }
                                await GetCurrentPartNumberFromAppliance("0");
                                DeviceInitDelay(3000);
                                taskCompleteSource.SetResult(true);
                            }
                            break;
                        case DiagFunctionality.ApplianceDataUpdate:
                            {
                                // No local file path is checked for this functionality; only the
                                // appliance data is fetched.
                                await GetApplianceSerialNumber();
                                DeviceInitDelay(3000);
                                taskCompleteSource.SetResult(true);
                            }
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from the appliance reads also land here, so the caller sees false
                    // and shows the parse error popup.
                    AppFactory.Resolve<ILoggerService>().LogError("DeviceConnectionPageViewModel::ReadFileAsStream(), Reading File from storage failed", exception);
                    taskCompleteSource.SetResult(false);
                }
            });

            return taskCompleteSource.Task;
        }

        //Read setting file version, current version status
        private async Task GetCurrentPartNumberFromAppliance(string projectIndexValue)
        {
            // Queries the ACU target with a fixed "0" argument and the given project index; a null
            // reply is handled below rather than thrown.
            var projectData = await DiagSequenceController.GetApplianceVersion(Constants.NucleusPlatformACUTarget, "0", projectIndexValue);

            if (projectData != null)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Get File Version :: ProjectReleaseNumber -" + projectData.ProjectReleaseNumber + ": ProjectIndex - " + projectData.ProjectIndex + ": ProjectName - " +
                          projectData.ProjectName + ": ProjectReleaseDate - " + projectData.ProjectReleaseDate + ": ProjectReleaseRevision - " + projectData.ProjectReleaseRevision + ": ProductType - " +
                          projectData.ProductType + ": PlatformType - " + projectData.PlatformType + ": DeviceType - " + projectData.DeviceType + " Request Result : " + projectData.RequestResult);

                // Uses the release number with NUL characters stripped, for example "ABC\0\0"
                // becomes "ABC"; when the release number is empty, the request result's text is
                // stored instead.
                var version = string.IsNullOrEmpty(projectData.ProjectReleaseNumber) ? projectData.RequestResult.ToString() : projectData.ProjectReleaseNumber.Replace("\0", "").ToString();

                // Any functionality other than SettingFileUpdate writes the firmware field.
                if (_calledPageName == DiagFunctionality.SettingFileUpdate)
                {
                    AppState.AppIdent.SettingFileCurrentPartNumber = version;
                }
                else
                {
                    AppState.AppIdent.FirmwareFileCurrentPartNumber = version;
                }
            }
            else
            {
                // A null reply still fills the current part number, with the localized no-response
                // message, so the information view has text to show.
                AppFactory.Resolve<ILoggerService>().LogError("Read SettingFile/FirmwareFile version - projectData Null Response From Appliance", null);
                if (_calledPageName == DiagFunctionality.SettingFileUpdate)
                {
                    AppState.AppIdent.SettingFileCurrentPartNumber = LocalizationResource.NoResponseFromApplianceTextMessage;
                }
                else
                {
                    AppState.AppIdent.FirmwareFileCurrentPartNumber = LocalizationResource.NoResponseFromApplianceTextMessage;
                }
            }
        }

        private async Task GetApplianceSerialNumber()
        {
            // Stores whatever the controller returns in AppState for the appliance data update
            // page to read.
            var applianceData = await DiagSequenceController.GetApplianceData();
            AppState.AppIdent.ApplianceData = applianceData;
        }

        /// <summary>
        /// Blocks the calling thread for ms milliseconds with Wait instead of yielding; callers
        /// here pass 1000, 2000 or 3000.
        /// </summary>
        private void DeviceInitDelay(int ms = 3000)
        {
            Task.Delay(ms).Wait();
        }

        /// <summary>
        /// Update-popup confirm callback; closes the popup and opens the update progress page with
        /// ServiceModuleUpdateProgress, all on the main thread.
        /// </summary>
        private async void DoServiceModuleUpdate()
        {
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().ClosePopup();
                await ShowPage(PageName.UpdateProgressPage, DiagFunctionality.ServiceModuleUpdateProgress);
            });
        }

        /// <summary>
        /// Update-popup cancel callback; after closing the popup it continues with normal routing
        /// for _calledPageName, showing the loader until NextPageIdentification finishes.
        /// </summary>
        private async void CancelServiceModuleUpdate()
        {
            await AppFactory.Resolve<IPopupService>().ClosePopup();
            await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");
            await NextPageIdentification();
            await AppFactory.Resolve<IPopupService>().HideLoader();
        }
        #endregion
    }
}
