/*
 * Runs a scripted appliance diagnostic sequence step by step, moving between pages and recording
 * each step's outcome. SetTestBasedOnLanguage must run first: it loads the step list and language
 * tables that Start and every later step read. Start switches the appliance into PC control,
 * creates the master record and hands over to ProcessNextStep. ProcessNextStep prepares the
 * current step and shows its welcome page, ExecuteTest then runs it by its action type, and
 * ShowResult records the outcome. When the steps run out, control mode is released, the stored
 * step details are saved and a test report is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using TALVONIA.OpcodesResultData;
using System.Globalization;
using ServiceApp.Core.ViewModel.DiagSequence;

namespace ServiceApp.Core.Controller
{
    /// <summary>
    /// All sequence state is held in static fields, so any instance created by a page continues the
    /// same sequence; the base constructor receives null.
    /// </summary>
    internal class SuperNovaDiagSequenceController : DiagSequenceController, IDiag
    {
        #region Static Variables
        /// <summary>
        /// Index of the next script to run. SetDiagDetail post-increments it, so while a step is
        /// shown it holds that step's 1-based number.
        /// </summary>
        public static int _currentStep; //For using static accross pages
        public static DateTime _seqStartTime;
        /// <summary>
        /// Master record for the run; created by InsertMasterTable, stamped with an end date when
        /// the sequence completes, then cleared once the report is shown.
        /// </summary>
        public static ModelDiag _diagMaster;
        /// <summary>
        /// Database id returned for the master record; every step detail and the report page refer
        /// to it.
        /// </summary>
        public static int _modelDiagId;
        /// <summary>
        /// True only between a successful PC control enable and the first disable attempt;
        /// CloseServiceModule and SendNormalModeRequest use it to decide whether a disable is
        /// needed.
        /// </summary>
        public static bool _isDiagnosticsMode;

        /// <summary>
        /// Step list for the active model, taken from AppState.SNTestSteps by
        /// SetTestBasedOnLanguage; Start and every step read it.
        /// </summary>
        static SuperNovaTestdata _testData;
        /// <summary>
        /// Script of the step in progress; null before the first step and after closing or
        /// finishing, which the manual confirmation handlers and GetAVMonitorData check for.
        /// </summary>
        static SuperNovaTestscript _currentTestScript;
        #endregion

        public SuperNovaDiagSequenceController() : base(null)
        {
        }

        #region Public Functions
        /// <summary>
        /// Leaves the sequence: PC control is released only when the service box is still connected
        /// and the appliance was put into control mode. Shared step data is cleared either way, so
        /// SetTestBasedOnLanguage must load it again before another run.
        /// </summary>
        public async Task CloseServiceModule()
        {
            if (AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
            {
                if (_isDiagnosticsMode)
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("Diagnosis back button clicked - SendNormalModeRequest");
                    await SendNormalModeRequest();
                }
            }

            AppState.SNTestSteps = null;
            AppFactory.DiagObj = null;
            _currentTestScript = null;
        }

        /// <summary>
        /// Does nothing once the script has been cleared, so a late tap after closing or finishing
        /// cannot record a result.
        /// </summary>
        public async Task ProcessManualSuccess()
        {
            if (_currentTestScript != null)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessManualSuccess(), User confirmation page: Success");
                await ShowResult(true, GetLanguageText(_currentTestScript.TestDisplay.TestPassDisplay));
            }
        }

        public async Task ProcessManualFail()
        {
            if (_currentTestScript != null)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessManualFail(), User confirmation page: Fail");
                // ShowResult replaces the text with the script's fail display anyway when success
                // is false.
                await ShowResult(false, GetLanguageText(_currentTestScript.TestDisplay.TestFailDisplay));
            }
        }

        /// <summary>
        /// Clearing the script first makes any pending confirmation or monitor callback a no-op
        /// before navigation leaves the sequence pages.
        /// </summary>
        private void RemovePages()
        {
            _currentTestScript = null;
            AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
        }

        /// <summary>
        /// Needs _testData already loaded, because the enable request reads its INIT entries. If
        /// the appliance refuses, no step starts and the master record is not created.
        /// </summary>
        public async Task Start(string jsonPath)
        {
            await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");

            try
            {
                bool isresponsereceived = await SendDiagnosticModeRequest();

                if (isresponsereceived)
                {
                    _isDiagnosticsMode = true;

                    // Pauses after control is granted and before the first step: 1 second with the
                    // mock service library, 5 seconds otherwise.
                    if (Settings.UseMockServiceLib)
                        await Task.Delay(1000);
                    else
                        await Task.Delay(5000);

                    AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::Start(), Starting sequence");

                    _currentStep = 0;

                    _seqStartTime = DateTime.Now;

                    // Step details are collected in memory during the run and written to the
                    // database only at the end, in UpdateDiagDetails.
                    DiagUtil.modelDiagDetailsList = new System.Collections.Generic.List<ModelDiagDetail>();

                    // The master row must exist before any step, because each step detail takes
                    // its id.
                    await InsertMasterTable();

                    await AppFactory.Resolve<IPopupService>().HideLoader();

                    // Starts from the step chosen in AppState. For example, TestStep 3 gives index
                    // 2, so SetDiagDetail picks the third script and shows it as step 3.
                    _currentStep = AppState.TestStep - 1; // 0-based

                    await ProcessNextStep();
                }
                else
                {
                    await AppFactory.Resolve<IPopupService>().HideLoader();

                    await AppFactory.Resolve<IPopupService>().ShowError("Error", "Failed to send FTV Mode Enable request to appliance. Please try again.");
                }
            }
            catch (Exception ex)
            {
                await AppFactory.Resolve<IPopupService>().HideLoader();
                AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::Start(), Failed to send request to appliance", ex);
                await AppFactory.Resolve<IPopupService>().ShowError("Error", "Failed to send request to appliance : " + ex.Message);
            }
        }

        /// <summary>
        /// Only the first INIT entry with a non-empty target is sent, and its result is returned.
        /// With no INIT entries or no targets, it returns true and the sequence starts without a
        /// mode request.
        /// </summary>
        private async Task<bool> SendDiagnosticModeRequest()
        {
            if (_testData.INIT != null)
            {
                if (_testData.INIT.Count() > 0)
                {
                    foreach (var init in _testData.INIT)
                    {
                        if (!string.IsNullOrEmpty(init.EnablePCControlFunction.Target))
                        {
                            return await SendInitDeInitRequestAsync(true, init.EnablePCControlFunction.Target);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The flag is cleared before the request goes out, so a second call returns true at once,
        /// even when the first send failed.
        /// </summary>
        private async Task<bool> SendNormalModeRequest()
        {
            if (!_isDiagnosticsMode)
            {
                return true;
            }

            _isDiagnosticsMode = false;

            if (_testData.DEINIT != null)
            {
                if (_testData.DEINIT.Count() > 0)
                {
                    // As with INIT, only the first DEINIT entry with a non-empty target is used.
                    foreach (var deinit in _testData.DEINIT)
                    {
                        if (!string.IsNullOrEmpty(deinit.DisablePCControlFunction.Target))
                        {
                            return await SendInitDeInitRequestAsync(false, deinit.DisablePCControlFunction.Target);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts the script's target text to an int and then to a byte, and asks the nucleus
        /// handler to enable or disable PC control for that target.
        /// </summary>
        private async Task<bool> SendInitDeInitRequestAsync(bool IsPCControlEnable, string target)
        {
            byte initTarget = DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(target));

            INucleusHelper nucleusHelper = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

            if (IsPCControlEnable)
            {
                return await nucleusHelper.EnablePCControl(initTarget);
            }

            return await nucleusHelper.DisablePCControl(initTarget);
        }

        /// <summary>
        /// Picks the page flow from the script's TypeofAction. An unknown type throws, and the
        /// catch below turns that into the same warning as any other step failure.
        /// </summary>
        public async Task ExecuteTest()
        {
            var comm = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);

            //check communication
            if (comm.IsConnected())
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ExecuteTest(), Application connected");
                try
                {
                    //execute test
                    switch (_currentTestScript.TestDetails.TypeofAction)
                    {
                        case "Automatic-Automatic":
                            await ShowAutoAutoPage();
                            break;

                        case "Automatic-Manual":
                            await ShowAutoManualPage();
                            break;

                        case "Manual-MonitorAutomatic":
                            await ShowManualMonitorAutoPage();
                            break;

                        case "Automatic-Automatic-Manual":
                            await ShowAutoAutoManualPage();
                            break;

                        default:
                            throw new Exception("Type of action not supported TypeofAction - " + _currentTestScript.TestDetails.TypeofAction);
                    }
                }
                catch (Exception ex)
                {
                    await AppFactory.Resolve<IPopupService>().HideLoader();
                    if (comm.IsConnected())
                    {
                        await AppFactory.Resolve<IPopupService>().ShowWarning("Error", "Unhandled error. Press Ok button to proceed to next step.", () =>
                        {
                            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
                            {
                                await ProcessNextStep();
                                AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::ExecuteTest(), Exception :  ", ex);
                            });
                        }, true);
                    }
                }
            }
            else
            {
                // With no connection, the warning's callback leaves the sequence via RemovePages.
                await AppFactory.Resolve<IPopupService>().ShowWarning(
                    Resources.Strings.LocalizationResource.Warning,
                    Resources.Strings.LocalizationResource.DeviceDisConnection,
                    () => RemovePages(), true);
            }
        }

        /// <summary>
        /// Reads the project data from the appliance for the script's target, board and project
        /// index. Errors are logged and rethrown so ExecuteTest shows its warning.
        /// </summary>
        private async Task ShowAutoAutoPage()
        {
            try
            {
                await AppFactory.Resolve<IPopupService>().ShowLoader(Common.Constants.LoaderDiagColor);
                var ApplienceData = await GetApplianceVersion(DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(_currentTestScript.TestDetails.Target)), _currentTestScript.GetProjectData.BoardIndex, _currentTestScript.GetProjectData.ProjectIndex);
                await AppFactory.Resolve<IPopupService>().HideLoader();

                await ShowAutoAutoResult(ApplienceData);
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::ShowAutoAutoPage() ", ex);
                throw;
            }
        }

        /// <summary>
        /// Compares the appliance's release number with the expected part number: for ProjectIndex
        /// "0" it is the first flash record of the imported model, otherwise the settings file part
        /// number. A match and a mismatch are both shown as success; a mismatch only appends an
        /// update-available warning. Only a missing appliance reply fails the step.
        /// </summary>
        private async Task ShowAutoAutoResult(ProjectData ApplienceData)
        {
            string PartNumber = string.Empty;

            if (_currentTestScript.GetProjectData.ProjectIndex == "0")
            {
                var flash = await AppFactory.GetDb().GetFlashByModel(AppState.ModelImportId);

                if (flash != null && flash.Count > 0)
                {
                    // With no flash records, PartNumber stays empty, so any non-empty release
                    // number counts as a mismatch.
                    PartNumber = flash[0].PartNumber;
                }
            }
            else
            {
                PartNumber = AppState.AppIdent.SettingFileNewPartNumber;
            }

            if (ApplienceData != null)
            {
                string version = PartNumber;
                string appversion = ApplienceData.ProjectReleaseNumber;
                string Message = string.Empty;

                if (version == appversion)
                {
                    if (_currentTestScript.GetProjectData.ProjectIndex == "FE")
                    {
                        Message = Resources.Strings.LocalizationResource.AcuSFPartNoText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestSFPartNoText + PartNumber;
                    }
                    else if (_currentTestScript.GetProjectData.ProjectIndex == "0")
                    {
                        // For project "0", target "1" and "2" pick the two part number texts; any
                        // other target leaves Message empty.
                        if (_currentTestScript.TestDetails.Target == "1")
                            Message = Resources.Strings.LocalizationResource.AcuPNText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestAcuPNText + PartNumber;
                        else if (_currentTestScript.TestDetails.Target == "2")
                            Message = Resources.Strings.LocalizationResource.HMIPNText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestHmiPNText + PartNumber;
                    }
                    else
                    {
                        Message = "Test result need to be confirmed";
                    }
                    await ShowResult(true, Message);
                }
                else
                {
                    if (_currentTestScript.GetProjectData.ProjectIndex == "FE")
                    {
                        Message = Resources.Strings.LocalizationResource.AcuSFPartNoText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestSFPartNoText + PartNumber + Environment.NewLine + Environment.NewLine + Resources.Strings.LocalizationResource.Warning + " : " + Environment.NewLine + Resources.Strings.LocalizationResource.SettingsFileUpdateAvailableLabel;
                    }
                    else if (_currentTestScript.GetProjectData.ProjectIndex == "0")
                    {
                        if (_currentTestScript.TestDetails.Target == "1")
                            Message = Resources.Strings.LocalizationResource.AcuPNText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestAcuPNText + PartNumber + Environment.NewLine + Environment.NewLine + Resources.Strings.LocalizationResource.Warning + " : " + Environment.NewLine + Resources.Strings.LocalizationResource.FirmwareFileUpdateAvailableLabel;
                        else if (_currentTestScript.TestDetails.Target == "2")
                            Message = Resources.Strings.LocalizationResource.HMIPNText + appversion + Environment.NewLine + Resources.Strings.LocalizationResource.LatestHmiPNText + PartNumber + Environment.NewLine + Environment.NewLine + Resources.Strings.LocalizationResource.Warning + " : " + Environment.NewLine + Resources.Strings.LocalizationResource.FirmwareFileUpdateAvailableLabel;
                    }
                    else
                    {
                        Message = "Test result need to be confirmed";
                    }
                    await ShowResult(true, Message);
                }
            }
            else
            {
                await ShowResult(false, Resources.Strings.LocalizationResource.NoResponseFromApplianceTextMessage);
            }
        }

        /// <summary>
        /// Sends the script's load command. It shows the reply payload as an integer string, or
        /// "Failed" when no reply came, and leaves the pass or fail decision to the user through
        /// ProcessManualSuccess or ProcessManualFail.
        /// </summary>
        private async Task ShowAutoManualPage()
        {
            await AppFactory.Resolve<IPopupService>().ShowLoader(Common.Constants.LoaderDiagColor);

            var serviceResponse = await SetLoad(_currentTestScript.TestDetails.Target, _currentTestScript.SetLoad);

            string setLoadValue = "Failed";

            if (serviceResponse != null)
            {
                setLoadValue = DiagUtil.ByteArray2IntegerString(serviceResponse.PayLoads);
            }

            var model = new UserConfirmationPageViewModel
            {
                TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
                TitleDetail = GetTestDetail(),
                UserConfirmation = setLoadValue
            };
            await AppFactory.Resolve<IPopupService>().HideLoader();
            await ShowPage(PageName.UserConfirmationPage, model);
        }

        /// <summary>
        /// Entry point from the page for the manual-with-automatic-read flow; it only forwards to
        /// the variable request below.
        /// </summary>
        public Task ProcessManualAuto() => AutoAutoManualTalvoniaRequest();

        public async Task AutoAutoManualTalvoniaRequest()
        {
            await AppFactory.Resolve<IPopupService>().ShowLoader(Common.Constants.LoaderDiagColor);

            var specResponseData = await TalvoniaRequestSpecificVariable();

            string manualcheckResponse = "Failed";

            if (specResponseData != null && specResponseData.IsResponseSuccess)
            {
                // The page shows the raw value, or "Failed" when there is no script request or no
                // successful response.
                manualcheckResponse = specResponseData.Value.ToString();
            }

            var model = new UserConfirmationPageViewModel
            {
                TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
                TitleDetail = GetTestDetail(),
                UserConfirmation = manualcheckResponse
            };
            await AppFactory.Resolve<IPopupService>().HideLoader();
            await ShowPage(PageName.UserConfirmationPage, model);
        }

        /// <summary>
        /// Applies the load without checking the reply, then opens the property display page with a
        /// timer, set to the script's test time through DiagUtil.GetDefaultTime.
        /// </summary>
        private async Task ShowAutoAutoManualPage()
        {
            await SetLoad(_currentTestScript.TestDetails.Target, _currentTestScript.SetLoad);

            var model = new PropertyDisplayPageViewModel
            {
                TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
                TitleDetail = GetTestDetail(),
                UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
                SecondsToWait = DiagUtil.GetDefaultTime(_currentTestScript.TestDetails.TestTimeseconds),
                IsMonitorAuto = true,
                IsManualButtonVisibility = false,
                IsAutoMonitorAutoTouch = false,
                IsShowTimer = true
            };
            await ShowPage(PageName.PropertyDisplayPage, model);
        }

        /// <summary>
        /// Reads the monitored value for the property display page and reports whether it passes.
        /// With no active script, it marks the process as terminated and returns true, so the page
        /// can stop.
        /// </summary>
        public async Task<bool> GetAVMonitorData(PropertyDisplayPageViewModel model)
        {
            model.IsProcessTerminated = false;

            if (_currentTestScript == null)
            {
                model.IsProcessTerminated = true;
                return true;
            }

            var specResponseData = await TalvoniaRequestSpecificVariable();

            bool isresultSuccess = false;

            if (specResponseData != null && specResponseData.IsResponseSuccess)
            {
                // Takes ByteLength bytes from BytePosition in the raw reply and converts them by
                // the script's value name, so the shown text is also the value that validation
                // checks.
                byte[] valueData = DiagUtil.GetDataBytes(specResponseData.Bytes, _currentTestScript.Response.BytePosition, _currentTestScript.Response.ByteLength);

                model.DisplayName = GetLanguageText(_currentTestScript.Response.Valuename);
                model.DisplayValue = DiagUtil.ApplyConversion(valueData, _currentTestScript.Response.Valuename);
                model.DisplayUnit = _currentTestScript.Response.Unit;
            }
            else
            {
                // On a failed read, only DisplayValue changes; name and unit keep their previous
                // values, and the result is false.
                model.DisplayValue = Resources.Strings.LocalizationResource.NoResponseFromApplianceTextMessage;
                return isresultSuccess;
            }

            // Pass or fail is decided on the converted display string against the script's limits,
            // not on the raw bytes.
            bool isSuccess = DiagUtil.ValidateResponseForSuperNova(_currentTestScript, model.DisplayValue);

            return isSuccess;
        }

        /// <summary>
        /// A skip is recorded on the current step's detail before moving on. The completion check
        /// must come before SetDiagDetail, which would otherwise index past the last script.
        /// </summary>
        public async Task ProcessNextStep(TestStatus testStatus = TestStatus.Success)
        {

            if (testStatus == TestStatus.Skipped)
            {
                UpdateStatusInDb(TestStatus.Skipped, "");
            }

            if (await ReportPageShown())
                return;

            AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessNextStep(),  Processing Next Step");

            SetDiagDetail();

            await ShowWelcomePage();
        }

        /// <summary>
        /// Completion means the index has reached the script count. The end date is stored at once,
        /// but UpdateDiagDetails is async void and is not awaited, so this returns true before the
        /// details are saved and the report is shown.
        /// </summary>
        private async Task<bool> ReportPageShown()
        {
            //DiagSequence Completed
            if (_currentStep >= _testData.TestScripts.Length)
            {
                //Update master table
                _diagMaster.DiagEndDate = DateTime.Now;
                await _db.UpdateModelDiagEndDateAsync(_diagMaster);
                UpdateDiagDetails();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases PC control, then inserts each collected detail on its own. A failed insert is
        /// logged and the rest are still tried. Script and master are cleared only after the report
        /// page opens.
        /// </summary>
        private async void UpdateDiagDetails()
        {
            await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");
            await SendNormalModeRequest();

            for (int i = 0; i < DiagUtil.modelDiagDetailsList.Count; i++)
            {
                try
                {
                    await _db.InsertModelDiagDetailAsync(DiagUtil.modelDiagDetailsList[i]);
                }
                catch (Exception ex)
                {
                    AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::UpdateDiagDetails(), Detail insert failed", ex);
                }
            }

            var serBox = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);

            await AppFactory.Resolve<IPopupService>().HideLoader();

            var model = new TestReportViewModel(_modelDiagId);

            model.ModelNumber = AppState.AppIdent.ModelName;

            await ShowPage(PageName.TestReport, model);

            _currentTestScript = null;
            _diagMaster = null;
        }

        /// <summary>
        /// Takes the script at the current index and advances it. The new detail's StepId is
        /// therefore 1-based: index 0 becomes StepId 1.
        /// </summary>
        private void SetDiagDetail()
        {
            _currentTestScript = _testData.TestScripts[_currentStep++];

            _diagDetail = new ModelDiagDetail
            {
                StepDiagDate = DateTime.Now,
                StepId = _currentStep,
                StepName = GetLanguageText(_currentTestScript.TestDetails.TestName),
                ModelDiagId = _modelDiagId
            };
        }

        private Task ShowWelcomePage()
        {
            var model = new WelcomePageViewModel();
            model.TitleDetail = GetTestDetail();
            model.TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest);
            return ShowPage(PageName.DiagSequenceWelcomePage, model);
        }

        /// <summary>
        /// Matches language entries by primary subtag only: a UI culture "de-DE" matches an entry
        /// "de" or "de-AT". If no entry matches, or the match has empty data, the first entry whose
        /// tag contains a hyphen is used. The first entry is always kept as the default table.
        /// </summary>
        public void SetTestBasedOnLanguage()
        {
            _testData = AppState.SNTestSteps.TestData;

            string lang = CultureInfo.CurrentUICulture.Name;

            if (AppState.SNTestSteps.LanguageData != null)
            {
                var LangData = (from pair in AppState.SNTestSteps.LanguageData where pair.Language.ToLower().Split('-')[0].Equals(lang.ToLower().Split('-')[0]) select pair.Data).FirstOrDefault();

                if (LangData != null)
                {
                    if(LangData.Length == 0)
                        LangData = (from pair in AppState.SNTestSteps.LanguageData where pair.Language.Contains("-") select pair.Data).FirstOrDefault();
                }
                else
                {
                    LangData = (from pair in AppState.SNTestSteps.LanguageData where pair.Language.Contains("-") select pair.Data).FirstOrDefault();
                }

                DiagSequenceController.LangData = LangData;
                LangDataDefault = AppState.SNTestSteps.LanguageData[0].Data;
            }
        }

        /// <summary>
        /// Stores the text on the step detail, then builds the result page. A failure swaps in the
        /// script's fail display text, status and error icon, and that final text is what
        /// UpdateStatusInDb records.
        /// </summary>
        private async Task ShowResult(bool success, string resultToShow)
        {
            _diagDetail.ResponseData = resultToShow;

            var model = new ResultPageViewModel
            {
                TitleDetail = GetTestDetail(),
                TestInformation = _diagDetail.ResponseData,
                Result = "",
                Status = "Success",
                ResultIcon = "status_success.png",
                ResultIconPath = AppFactory.Resolve<IPlatformService>().GetImagePath("status_success.png"),
                SuccessVisiblity = success,
                FailedVisiblity = !success
            };
            if (!success)
            {
                model.Status = "Failed";
                model.TestInformation = GetLanguageText(_currentTestScript.TestDisplay.TestFailDisplay);
                model.ResultIcon = "status_error.png";
                model.ResultIconPath = AppFactory.Resolve<IPlatformService>().GetImagePath("status_error.png");
            }
            UpdateStatusInDb(success ? TestStatus.Success : TestStatus.Failed, model.TestInformation);
            await ShowPage(PageName.DiagSequenceResultPage, model);
        }

        /// <summary>
        /// CurrentStep is read after SetDiagDetail's increment, so it shows the 1-based number,
        /// such as "3" of the total script count.
        /// </summary>
        private TitleViewModel GetTestDetail()
        {
            return new TitleViewModel()
            {
                TestTitle = GetLanguageText(_currentTestScript.TestDetails.TestName),
                CurrentStep = _currentStep.ToString(),
                OfLabelText = "Of",
                TotalStepCount = _testData.TestScripts.Length.ToString(),
                ModelNumber = AppState.AppIdent != null ? AppState.AppIdent.ModelName : ""
            };
        }

        /// <summary>
        /// Start and end dates both begin as the sequence start time; ReportPageShown later
        /// overwrites the end date.
        /// </summary>
        public async Task InsertMasterTable()
        {
            _diagMaster = new ModelDiag()
            {
                AppLoginId = AppState.AppLoginId,
                DiagStartDate = _seqStartTime,
                DiagEndDate = _seqStartTime,
                ModelImportId = AppState.ModelImportId
            };

            _modelDiagId = await _db.InsertModelDiagAsync(_diagMaster);
        }

        public Task SetJumbingPage()
        {
            var model = new WelcomePageViewModel();
            return ShowPage(PageName.JumbingTestPage, model);
        }

        /// <summary>
        /// Lists every script's step number and raw TestName for the jump page. The names are not
        /// passed through GetLanguageText, and the list comes straight from AppState.SNTestSteps.
        /// </summary>
        public System.Collections.Generic.List<JumbTestModel> FillTestSteps()
        {
            System.Collections.Generic.List<JumbTestModel> data = new System.Collections.Generic.List<JumbTestModel>();

            foreach (var item in AppState.SNTestSteps.TestData.TestScripts)
            {
                JumbTestModel model = new JumbTestModel();
                model.Step = item.Step;
                model.TestName = item.TestDetails.TestName;
                data.Add(model);
            }

            return data;
        }

        /// <summary>
        /// Same page as the automatic-automatic-manual flow, but no load is applied first and the
        /// timer is hidden.
        /// </summary>
        private async Task ShowManualMonitorAutoPage()
        {
            var model = new PropertyDisplayPageViewModel
            {
                TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
                TitleDetail = GetTestDetail(),
                UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
                SecondsToWait = DiagUtil.GetDefaultTime(_currentTestScript.TestDetails.TestTimeseconds),
                IsMonitorAuto = true,
                IsManualButtonVisibility = false,
                IsAutoMonitorAutoTouch = false,
                IsShowTimer = false
            };
            await ShowPage(PageName.PropertyDisplayPage, model);
        }

        #region TALVONIA commands
        /// <summary>
        /// Target and load id go from text to int to byte, and the load data text becomes the
        /// payload bytes; the helper also receives a fixed 2000.
        /// </summary>
        private async Task<ServiceLibResponseData> SetLoad(string target, SetLoad setLoad)
        {
            INucleusHelper nucleusHelper = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

            byte NucleusTarget = DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(target));
            byte loadId = DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(setLoad.LoadId));

            byte[] payload = DiagUtil.ConvertString2ByteArray(setLoad.LoadData);

            return await nucleusHelper.SetLoad(NucleusTarget, loadId, payload, 2000);
        }

        private async Task<NucleusSpecificVariableResponse> RequestSpecificVariable(string target, RequestSpecificVariable requestSpecificVariable)
        {
            INucleusHelper nucleusHelper = (INucleusHelper)AppFactory.Resolve<IPlatformService>().GetServiceModInstance(HANDLER.NUCLEUS_HANDLER);

            byte NucleusTarget = DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(target));
            byte variableId = DiagUtil.ConvertInt2Byte(DiagUtil.ConvertString2Int(requestSpecificVariable.VariableId));
            int offset = DiagUtil.ConvertString2Int(requestSpecificVariable.Offset);
            // Only "yes" in any letter case selects little-endian; any other text means
            // big-endian.
            bool isLittleEndian = requestSpecificVariable.IsLittleEndian.ToUpperInvariant() == "YES" ? true : false;
            VariableDataTypes datatype = GetDataType(requestSpecificVariable.DataType);
            // "NA" is sent as 0, and any other text is parsed as a number.
            int timeout = requestSpecificVariable.Timeout == "NA" ? 0 : DiagUtil.ConvertString2Int(requestSpecificVariable.Timeout);

            return await nucleusHelper.RequestSpecificVariable(NucleusTarget, variableId, datatype, offset, isLittleEndian, timeout);
        }

        private VariableDataTypes GetDataType(string type)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Test script data type : DataType - " + type);

            // Data types not listed below fall back to Byte after logging.
            VariableDataTypes varType = VariableDataTypes.Byte;

            // Upper-casing makes matching case-insensitive, so "uint16" maps to UInt16; the logged
            // text keeps the script's original casing.
            type = type.ToUpperInvariant();
            switch (type)
            {
                case "UINT8":
                    {
                        varType = VariableDataTypes.Byte;
                        break;
                    }

                case "UINT16":
                    {
                        varType = VariableDataTypes.UInt16;
                        break;
                    }

                case "UINT32":
                    {
                        varType = VariableDataTypes.UInt32;
                        break;
                    }

                case "UINT64":
                    {
                        varType = VariableDataTypes.UInt64;
                        break;
                    }

                case "SINT16":
                    {
                        varType = VariableDataTypes.Int16;
                        break;
                    }

                case "SINT32":
                    {
                        varType = VariableDataTypes.Int32;
                        break;
                    }

                case "SINT64":
                    {
                        varType = VariableDataTypes.Int64;
                        break;
                    }

                default:
                    {
                        AppFactory.Resolve<ILoggerService>().LogInfo("UnRecognised Test script data type : DataType - " + type);
                        break;
                    }
            }

            return varType;
        }

        /// <summary>
        /// Returns null when the current script has no variable request or when the request throws
        /// (for example, with no current script). Callers treat null the same as an unsuccessful
        /// reply.
        /// </summary>
        public async Task<NucleusSpecificVariableResponse> TalvoniaRequestSpecificVariable()
        {
            try
            {
                if (_currentTestScript.RequestSpecificVariable != null)
                {
                    var data = await RequestSpecificVariable(_currentTestScript.TestDetails.Target, _currentTestScript.RequestSpecificVariable);

                    return data;
                }

                return null;
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SuperNovaDiagSequenceController: TalvoniaRequestSpecificVariable():", ex);
                return null;
            }
        }
        #endregion
    }
    #endregion
}
