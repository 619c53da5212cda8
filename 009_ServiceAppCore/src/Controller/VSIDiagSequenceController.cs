/*
 * Runs a step-by-step appliance diagnostic sequence over the service box connection and keeps all
 * of its progress in static fields, so every instance works on one shared sequence.
 * SetTestBasedOnLanguage must run first because it loads _testData and the language tables. Start
 * sends the INIT requests and inserts the master record, then ProcessNextStep loads the next
 * script and shows its welcome page. ExecuteTest then picks a page by TypeofAction, sends the
 * step's request and reaches ShowResult directly or through the manual and monitor callbacks.
 * After the last script, ReportPageShown stamps the end date, sends DEINIT, stores the step
 * details and shows the report.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.Core.Interface;
using ServiceApp.Core.ViewModel.DiagSequence;

namespace ServiceApp.Core.Controller
{
    class VSIDiagSequenceController:DiagSequenceController, IDiag
    {
		/// <summary>
		/// Index of the next script to load. SetDiagDetail post-increments it, so while a step is
		/// on screen it holds that step's 1-based number: from 0 it loads TestScripts[0] and
		/// becomes 1, which is used as StepId and as the step label.
		/// </summary>
		public static int _currentStep;
		/// <summary>
		/// Captured once per run in Start and copied into both the start and end dates of the
		/// master record.
		/// </summary>
		public static DateTime _seqStartTime;
		/// <summary>
		/// Master record for the run; its end date is rewritten when the last step finishes, and it
		/// is cleared after the report page is shown.
		/// </summary>
		public static ModelDiag _diagMaster;
		/// <summary>
		/// Id returned when the master record is inserted; it is stamped on every step detail and
		/// passed to the report view model.
		/// </summary>
		public static int _modelDiagId;
		/// <summary>
		/// True only between an accepted INIT and the DEINIT. SendNormalModeRequest clears it
		/// before sending, so DEINIT goes out at most once per run even though both closing and the
		/// report path call it.
		/// </summary>
		public static bool _isDiagnosticsMode;
		/// <summary>
		/// Set by SetTestBasedOnLanguage from AppState.VSITestSteps; it supplies the INIT and
		/// DEINIT lists and the TestScripts array that the step index walks.
		/// </summary>
		public static VSITestdata _testData;
		/// <summary>
		/// Script of the step on screen. Null means no run is active, and the manual callbacks and
		/// GetAVMonitorData then do nothing.
		/// </summary>
		public static VSITestscript _currentTestScript;

		/// <summary>
		/// Closes the service module.
		/// </summary>
		public async System.Threading.Tasks.Task CloseServiceModule()
		{
			// The normal-mode request is sent only when the box is still connected and diagnostics
			// mode is on; the state reset below runs in every case.
			if (AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).IsConnected())
				if (_isDiagnosticsMode)
				{
					AppFactory.Resolve<ILoggerService>().LogInfo("Diagnosis back button clicked - SendNormalModeRequest");
					await SendNormalModeRequest();
				}
			// Clearing the script makes any late confirmation or monitor poll a no-op.
			AppState.VSITestSteps = null;
			AppFactory.DiagObj = null;
			_currentTestScript = null;
		}

		/// <summary>
		/// Processes the manual success.
		/// </summary>
		public async System.Threading.Tasks.Task ProcessManualSuccess()
		{
			// A confirmation that arrives after the sequence was closed or finished is ignored.
			if (_currentTestScript != null)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessManualSuccess(), User confirmation page: Success");
				await ShowResult(true, "");
			}
		}

		/// <summary>
		/// Processes the manual fail.
		/// </summary>
		public async System.Threading.Tasks.Task ProcessManualFail()
		{
			if (_currentTestScript != null)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessManualFail(), User confirmation page: Fail");

				// Whatever the action type, the step is recorded as failed with an empty result
				// text.
				if (_currentTestScript.TestDetails.TypeofAction == "Automatic-Manual")
				{
					await ShowResult(false, "");
				}
				else if (_currentTestScript.TestDetails.TypeofAction == "Automatic-MonitorAutomatic")
				{
					await ShowResult(false, "");
				}
				else
				{
					await ShowResult(false, "");
				}
			}
		}

		/// <summary>
		/// Delegates to ProcessManualAuto, which sends the step request and shows the result.
		/// </summary>
		public Task AutoAutoManualTalvoniaRequest() => ProcessManualAuto();

		/// <summary>
		/// Processes the manual auto.
		/// </summary>
		public async Task ProcessManualAuto()
		{
			await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);
			ServiceLibResponseData response = await SendTestScriptRequest();
			if (response != null && response.IsResponseSuccess)
			{
				// The selected response bytes are shown as dashed hex, for example 0x01 and 0xA0
				// become "01-A0", and this same string is what ValidateResponse checks.
				string doutput = BitConverter.ToString(DiagUtil.GetDataBytes(response.PayLoads, _currentTestScript.Response.BytePosition, _currentTestScript.Response.ByteLength));
				// The result page is shown before the loader is hidden.
				await ShowResult(DiagUtil.ValidateResponse(response, _currentTestScript, doutput, _currentTestScript.CommandorFBKorMonitor), doutput);
				await AppFactory.Resolve<IPopupService>().HideLoader();
			}
			else
			{
				// A null or unsuccessful response records the step as failed with the text "No
				// Response".
				await ShowResult(false, "No Response");
				await AppFactory.Resolve<IPopupService>().HideLoader();
			}
		}

		/// <summary>
		/// Removes all Pages
		/// </summary>
		static void RemovePages()
		{
			// Used as the OK callback of the disconnection warning, so clearing the script ends
			// the run before returning to the diagnostics home page.
			_currentTestScript = null;
			AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
		}

		/// <summary>
		/// Start diag sequence.
		/// </summary>
		public async Task Start(string jsonPath)
		{
			await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");
			try 
			{				
				// The sequence starts only if the INIT request was accepted; when there is no INIT
				// entry to send, the request counts as accepted.
				if (await SendDiagnosticModeRequest())
				{
					_isDiagnosticsMode = true;
					//Timedelay for showing loader
					if (Settings.UseMockServiceLib)
						await Task.Delay(1000);
					else
						await Task.Delay(5000);
					// The loader stays up during the wait: 1000 ms with the mock service library
					// and 5000 ms otherwise.
					AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::Start(), Starting sequence");
					_currentStep = 0;
					_seqStartTime = DateTime.Now;
					// Each run gets a fresh list; step details collect here and are written to the
					// database only when the report is reached.
					DiagUtil.modelDiagDetailsList = new System.Collections.Generic.List<ModelDiagDetail>();
					await InsertMasterTable();
					await AppFactory.Resolve<IPopupService>().HideLoader();
					// AppState.TestStep is treated as a 1-based step number. For example, 3 gives
					// index 2, so ProcessNextStep loads TestScripts[2] and labels it step 3.
					_currentStep = AppState.TestStep - 1;
					await ProcessNextStep();
				}
				else
				{
					await AppFactory.Resolve<IPopupService>().HideLoader();
					await AppFactory.Resolve<IPopupService>().ShowError("Error", "Failed to send FTV Mode Enable request to appliance. Please try again.", null);
				}
			}
			catch (Exception e) 
			{
				// Any exception here, including a failed master insert, hides the loader and shows
				// the message. If it comes after INIT was accepted, _isDiagnosticsMode stays true,
				// so a later close still sends DEINIT.
				await AppFactory.Resolve<IPopupService>().HideLoader();
				AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::Start(), Failed to send request to appliance", e);
				await AppFactory.Resolve<IPopupService>().ShowError("Error", "Failed to send request to appliance : " + e.Message, null);
			}
		}

		/// <summary>
		/// Sends the Initial request.
		/// </summary>
		async Task<bool> SendDiagnosticModeRequest()
		{
			// Only the first INIT entry with both an API and an OPCode is sent, and its outcome is
			// the result. Entries without them are passed over, and no usable entry means true.
			if (_testData.INIT != null && _testData.INIT.Count() > 0)
			{
				foreach (var init in _testData.INIT)
				{
					if (!string.IsNullOrEmpty(init.Request.API) && !string.IsNullOrEmpty(init.Request.OPCode))
						return await SendInitDeInitRequest(init.Request.Node, init.Request.API, init.Request.OPCode, init.Request.Bytes);
				}
				return true;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Sends the DE-Initial request.
		/// </summary>
		async Task<bool> SendNormalModeRequest()
		{
			// Returns true without sending when diagnostics mode is off. Otherwise the same
			// first-usable-entry rule as for INIT applies to DEINIT.
			if (!_isDiagnosticsMode)
				return true;
			_isDiagnosticsMode = false;
			if (_testData.DEINIT != null && _testData.DEINIT.Count() > 0)
			{
				foreach (var deInit in _testData.DEINIT)
				{
					if (!string.IsNullOrEmpty(deInit.Request.API) && !string.IsNullOrEmpty(deInit.Request.OPCode))
						return await SendInitDeInitRequest(deInit.Request.Node, deInit.Request.API, deInit.Request.OPCode, deInit.Request.Bytes);
				}
				return true;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Executes the test.
		/// </summary>
		public async Task ExecuteTest()
		{
			var comm = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);

			if (comm.IsConnected())
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ExecuteTest(), Application connected");

				try
				{
					// Exact, case-sensitive match on the script's action type. An unknown value
					// throws and is handled by the catch below like any other failure.
					switch (_currentTestScript.TestDetails.TypeofAction) 
					{
						case "Automatic-Automatic":
							await ShowAutoAutoPage();
							break;

						case "Automatic-Manual":
							await ShowAutoManualPage();
							break;

						case "Automatic-ManualVerification":
							await ShowAutoManualVerificationPage();
							break;

						case "Automatic-MonitorAutomatic":
							await ShowAutoMonitorAutoTypePage();
							break;

						case "Automatic-MonitorManual":
							await ShowAutoMonitorManualTypePage();
							break;

						case "Automatic-MonitorAutomatic-Touch":
							await ShowAutoMonitorAutoTouchTypePage();
							break;

						case "Manual-MonitorAutomatic":
							await ShowManualMonitorAutoTypePage();
							break;

						case "Manual-Automatic":
							await ShowManualAutoPage();
							break;

						default:
							throw new Exception("Type of action not supported TypeofAction - " + _currentTestScript.TestDetails.TypeofAction);
					}
				}
				catch (Exception ex) 
				{
						// On any failure the loader is hidden. If the box is still connected, the
						// warning's OK button advances to the next step on the main thread and the
						// error is logged after that; if it is not connected, nothing is shown.
						await AppFactory.Resolve<IPopupService>().HideLoader();
					if (comm.IsConnected())
						await AppFactory.Resolve<IPopupService>()
							.ShowWarning("Error", "Unhandled error. Press Ok button to proceed to next step.", 
								() => 
							{
									AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () => {
										await ProcessNextStep();
										AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::ExecuteTest(), Exception :  ", ex);
								});
							},true);
				}
			}
			else 
			{
				// When disconnected, no request is sent and the warning's OK button ends the run
				// through RemovePages.
				await AppFactory.Resolve<IPopupService>()
					.ShowWarning(Resources.Strings.LocalizationResource.Warning,
					Resources.Strings.LocalizationResource.DeviceDisConnection,
				   RemovePages,true);
			}
		}

		/// <summary>
		/// Shows the auto auto page.
		/// </summary>
		async System.Threading.Tasks.Task ShowAutoAutoPage()
		{
			await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);

			var response = await SendTestScriptRequest();
			// The displayed result is the bytes converted by the lower-cased Feedbackvaluetype,
			// while validation uses their dashed hex form.
			if (response.IsResponseSuccess)
			{
				var data = DiagUtil.GetDataBytes(response.PayLoads, _currentTestScript.Response.BytePosition,
					_currentTestScript.Response.ByteLength);
				var result = DiagUtil.ApplyConversion(data, _currentTestScript.Response.Feedbackvaluetype.ToLower());
				await ShowResult(DiagUtil.ValidateResponse(response, _currentTestScript,
					BitConverter.ToString(data), _currentTestScript.CommandorFBKorMonitor), result);
				await AppFactory.Resolve<IPopupService>().HideLoader();
			}
			else
			{
				await ShowResult(false,"No Response");
				await AppFactory.Resolve<IPopupService>().HideLoader();
			}
		}

		/// <summary>
		/// Shows the Auto Manual page.
		/// </summary>
		async Task ShowAutoManualPage()
		{
			// The request is sent but its response is not checked. The user confirms the outcome,
			// and ProcessManualSuccess or ProcessManualFail records it.
			await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);
			int seconds = 0;
			int.TryParse(_currentTestScript.TestDetails.TestTimeseconds, out seconds);
			var response= await SendTestScriptRequest();
			var model = new UserConfirmationPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserConfirmation = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction)
			};
			await AppFactory.Resolve<IPopupService>().HideLoader();
			await ShowPage<UserConfirmationPageViewModel>(PageName.UserConfirmationPage, model);
		}

		/// <summary>
		/// Shows the user instruction page; its Next button sends the request and shows the result
		/// (ProcessManualAuto).
		/// </summary>
		async Task ShowManualAutoPage()
		{
			var model = new UserInstructionPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction)
			};
			await ShowPage<UserInstructionPageViewModel>(PageName.UserInstructionPage, model);
		}

		/// <summary>
		/// Show Auto Manual Verification Page
		/// </summary>
		async Task ShowAutoManualVerificationPage()
		{
			// The converted response value, or the no-response text, is shown to the user to
			// confirm instead of being validated in code.
			await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);
			var response = await SendTestScriptRequest();
			string confirmationData = Resources.Strings.LocalizationResource.NoResponseFromApplianceTextMessage;
			if (response.IsResponseSuccess)
			{
				confirmationData = DiagUtil.ApplyConversion(DiagUtil.GetDataBytes(response.PayLoads, 
					   _currentTestScript.Response.BytePosition, _currentTestScript.Response.ByteLength),
					   _currentTestScript.Response.Feedbackvaluetype.ToLower());
			}
			var model = new UserConfirmationPageViewModel()
			{
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserConfirmation = confirmationData
			};
			await AppFactory.Resolve<IPopupService>().HideLoader();
			await ShowPage<UserConfirmationPageViewModel>(PageName.UserConfirmationPage, model);
		}

		/// <summary>
		/// Shows the auto monitor auto type page.
		/// </summary>
		async System.Threading.Tasks.Task ShowAutoMonitorAutoTypePage()
		{
			// The command is sent as "CMD" whatever the script's own request type. A negative
			// answer is only logged and the page still opens. Later polls through GetAVMonitorData
			// use the script's type.
			if (!(await SendTestScriptRequest("CMD")).IsResponseSuccess)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ShowAutoMonitorAutoTypePage(), Negative Ackownlegment from appliance.");
			}
			var model = new PropertyDisplayPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
				SecondsToWait = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(_currentTestScript.TestDetails.TestTimeseconds))),
				IsMonitorAuto = true,
				IsManualButtonVisibility = false,
				IsAutoMonitorAutoTouch = false
			};
			await ShowPage<PropertyDisplayPageViewModel>(PageName.PropertyDisplayPage, model);
		}

		/// <summary>
		/// Shows the auto monitor manual type page.
		/// </summary>
		async System.Threading.Tasks.Task ShowAutoMonitorManualTypePage()
		{
			// No countdown is set for this variant; the manual button is visible so the user can
			// decide the outcome.
			if (!(await SendTestScriptRequest("CMD")).IsResponseSuccess)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ShowAutoMonitorManualTypePage(), Negative Ackownlegment from appliance.");
			}
			var model = new PropertyDisplayPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
				IsMonitorAuto = false,
				IsManualButtonVisibility = true,
				IsAutoMonitorAutoTouch = false
			};
			await ShowPage<PropertyDisplayPageViewModel>(PageName.PropertyDisplayPage, model);
		}

		/// <summary>
		/// Shows the auto monitor auto touch type page.
		/// </summary>
		async System.Threading.Tasks.Task ShowAutoMonitorAutoTouchTypePage()
		{
			if (!(await SendTestScriptRequest("CMD")).IsResponseSuccess)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ShowAutoMonitorAutoTouchTypePage(), Negative Acknowlegment from appliance.");
			}
			// Baselines of -1 mean none has been taken yet; the first CheckCoordinates call
			// replaces them with the current position.
			var model = new PropertyDisplayPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
				SecondsToWait = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(_currentTestScript.TestDetails.TestTimeseconds))),
				IsMonitorAuto = true,
				IsManualButtonVisibility = false,
				IsAutoMonitorAutoTouch = true,
				InitXCoordinateValue = -1,
				InitYCoordinateValue = -1,
			};
			await ShowPage<PropertyDisplayPageViewModel>(PageName.PropertyDisplayPage, model);
		}

		/// <summary>
		/// Shows the manual monitor auto type page.
		/// </summary>
		async Task ShowManualMonitorAutoTypePage()
		{
			// Nothing is sent before this page opens; the appliance is only queried by the page's
			// GetAVMonitorData polls.
			var model = new PropertyDisplayPageViewModel() {
				TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest),
				TitleDetail = GetTestDetail(),
				UserInstruction = GetLanguageText(_currentTestScript.ServiceTechAction.UserInstruction),
				SecondsToWait = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(_currentTestScript.TestDetails.TestTimeseconds))),
				IsMonitorAuto = true,
				IsManualButtonVisibility = false,
				IsAutoMonitorAutoTouch = false
			};
			await ShowPage<PropertyDisplayPageViewModel>(PageName.PropertyDisplayPage, model);
		}

		/// <summary>
		/// Gets the AV monitor data.
		/// </summary>
		/// <returns>The AV monitor data.</returns>
		/// <param name="model">Model.</param>
		public async Task<bool> GetAVMonitorData(PropertyDisplayPageViewModel model)
		{
			// Called per poll. IsProcessTerminated tells the caller the run is over, and the
			// return value is true when the current reading passes.
			model.IsProcessTerminated = false;
			if (_currentTestScript == null)
			{
				model.IsProcessTerminated = true;
				return true;
			}
			var response = await SendTestScriptRequest();
			bool isValid = false;
			if (!response.IsResponseSuccess)
			{
				// A failed response shows the no-response text and returns false, leaving
				// DisplayName and DisplayUnit unchanged.
				model.DisplayValue = Resources.Strings.LocalizationResource.NoResponseFromApplianceTextMessage;
				return isValid;
			}
			if (!model.IsAutoMonitorAutoTouch)
			{
				var data = DiagUtil.GetDataBytes(response.PayLoads, _currentTestScript.Response.BytePosition,
					_currentTestScript.Response.ByteLength);
				model.DisplayName = GetLanguageText(_currentTestScript.Response.Valuename);
				model.DisplayValue = DiagUtil.ApplyConversion(data, _currentTestScript.Response.Feedbackvaluetype.ToLower());
				model.DisplayUnit = _currentTestScript.Response.Unit;
				// Here validation uses the converted display value, not the hex string used by the
				// automatic pages.
				isValid = DiagUtil.ValidateResponse(response, _currentTestScript, model.DisplayValue, _currentTestScript.CommandorFBKorMonitor);
			}
			else
			{
				isValid = CheckCoordinates(response, model);
			}
			return isValid;
		}

		/// <summary>
		/// Process next step.
		/// </summary>
		public async System.Threading.Tasks.Task ProcessNextStep(TestStatus testStatus = TestStatus.Success)
		{
			// Only Skipped is written here; success and failure have already been stored by
			// ShowResult.
			if (testStatus == TestStatus.Skipped)
				UpdateStatusInDb(TestStatus.Skipped, "");

			// Once every script has been run, the report replaces the next step.
			if (await ReportPageShown())
				return;			

			AppFactory.Resolve<ILoggerService>().LogInfo("DiagSequenceController::ProcessNextStep(),  Processing Next Step");

			// Loads the next script and its detail record before the welcome page reads them.
			SetDiagDetail();

			await ShowWelcomePage();
		}

		/// <summary>
		/// Shows the test report when all steps are done.
		/// </summary>
		async System.Threading.Tasks.Task<bool> ReportPageShown()
		{

			// After the last script is loaded the index equals the script count. With 5 scripts,
			// the call after step 5 finds 5 >= 5 and ends the run.
			if (_currentStep >= _testData.TestScripts.Length)
			{
				_diagMaster.DiagEndDate = DateTime.Now;
				await _db.UpdateModelDiagEndDateAsync(_diagMaster);
				// UpdateDiagDetails is started without being awaited, so this method returns true
				// while DEINIT, the detail inserts and the report page are still pending.
				UpdateDiagDetails();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the diag details.
		/// </summary>
		async void UpdateDiagDetails()
		{
			await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");

			// DEINIT is sent before the details are stored.
			await SendNormalModeRequest();

			// Details are inserted one at a time; a failed insert is logged and the remaining
			// details are still attempted.
			for (int iterate = 0; iterate < DiagUtil.modelDiagDetailsList.Count; iterate++)
			{
				try
				{
					await _db.InsertModelDiagDetailAsync(DiagUtil.modelDiagDetailsList[iterate]);
				}
				catch (Exception ex)
				{
					AppFactory.Resolve<ILoggerService>().LogError("DiagSequenceController::UpdateDiagDetails(), Detail insert failed", ex);
				}
			}
			var serviceboxCommun = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER);

			await AppFactory.Resolve<IPopupService>().HideLoader();
			var testReport = new Core.ViewModel.DiagSequence.TestReportViewModel(_modelDiagId);
			testReport.ModelNumber = AppState.AppIdent.ModelName;
			await ShowPage<TestReportViewModel>(PageName.TestReport, testReport);
			// Clearing the script and master after the report stops any further callbacks from
			// acting on this run.
			_currentTestScript = null;
			_diagMaster = null;
		}

		/// <summary>
		/// Sets the diag detail.
		/// </summary>
		static void SetDiagDetail()
		{
			// The caller must ensure the index is within range, which ReportPageShown checks
			// first. The post-increment makes StepId 1-based.
			_currentTestScript = _testData.TestScripts[_currentStep++];

			// A new detail record is created per step; ShowResult and UpdateStatusInDb later fill
			// it on the same shared field.
			_diagDetail = new ModelDiagDetail();
			_diagDetail.StepDiagDate = DateTime.Now;
			_diagDetail.StepId = _currentStep;
			_diagDetail.StepName = GetLanguageText(_currentTestScript.TestDetails.TestName);
			_diagDetail.ModelDiagId = _modelDiagId;
		}

		/// <summary>
		/// Shows the welcome page.
		/// </summary>
		static System.Threading.Tasks.Task ShowWelcomePage()
		{
			// The welcome page is built from the script SetDiagDetail just loaded, so the two must
			// run in that order.
			var welcomePageModel = new WelcomePageViewModel();
			welcomePageModel.TitleDetail = GetTestDetail();
			welcomePageModel.TestInformation = GetLanguageText(_currentTestScript.TestDetails.DecriptionofTest);
			return ShowPage<WelcomePageViewModel>(PageName.DiagSequenceWelcomePage, welcomePageModel);
		}

		/// <summary>
		/// Sets the text based on language.
		/// </summary>
		public void SetTestBasedOnLanguage()
		{
			// Requires AppState.VSITestSteps to be set. When LanguageData is null, LangData and
			// LangDataDefault are left as they were.
			_testData = AppState.VSITestSteps.TestData;
			string lang = System.Globalization.CultureInfo.CurrentUICulture.Name;
			if (AppState.VSITestSteps.LanguageData != null)
			{
				// Languages match on the part before '-', ignoring case. For example, UI culture
				// "de-DE" matches an entry named "de" or "DE-AT", and the first match wins.
				var langData = AppState.VSITestSteps.LanguageData.Where(pair => pair.Language.ToLower().Split('-')[0].Equals(lang.ToLower().Split('-')[0])).
					Select(pair => pair.Data).FirstOrDefault();

				if (langData != null)
				{
					// A matching entry with empty data, or no match at all, falls back to the
					// first entry whose name contains '-'. If that also finds nothing, LangData
					// becomes null.
					if (langData.Length == 0)
					{
						langData = AppState.VSITestSteps.LanguageData.Where(pair => pair.Language.Contains("-"))
							.Select(pair => pair.Data).FirstOrDefault();
					}
				}
				else
				{
					langData = AppState.VSITestSteps.LanguageData.Where(pair => pair.Language.Contains("-"))
							.Select(pair => pair.Data).FirstOrDefault();
				}
				DiagSequenceController.LangData = langData;
				// The first language entry is always used as the default text source.
				DiagSequenceController.LangDataDefault = AppState.VSITestSteps.LanguageData[0].Data;
			}
		}

		/// <summary>
		/// Shows the result.
		/// </summary>
		/// <returns>The result.</returns>
		static async System.Threading.Tasks.Task ShowResult(bool success, string resultToShow)
		{
			// The raw result text is stored on the step detail. The page shows it only on success
			// and shows "---" on failure.
			_diagDetail.ResponseData = resultToShow;
			var viewModel = new ResultPageViewModel()
			{
				TitleDetail = GetTestDetail(),
				TestInformation = GetLanguageText(_currentTestScript.TestDisplay.TestPassDisplay),
				Result = success == true ? resultToShow : "---",
				Status = "Success",
				ResultIcon = "status_success.png",
				ResultIconPath = AppFactory.Resolve<IPlatformService>().GetImagePath("status_success.png"),
				SuccessVisiblity = success,
				FailedVisiblity = !(success)
			};
			if (!success)
			{
				viewModel.Status = "Failed";
				viewModel.TestInformation = GetLanguageText(_currentTestScript.TestDisplay.TestFailDisplay);
				viewModel.ResultIcon = "status_error.png";
				viewModel.ResultIconPath = AppFactory.Resolve<IPlatformService>().GetImagePath("status_error.png");
			}
			// The stored status carries the pass or fail display text, whichever was shown.
			UpdateStatusInDb(success == true ? TestStatus.Success : TestStatus.Failed, viewModel.TestInformation);
			await ShowPage<ResultPageViewModel>(PageName.DiagSequenceResultPage, viewModel);
		}

		/// <summary>
		/// Checks the coordinates.
		/// </summary>
		static bool CheckCoordinates(ServiceLibResponseData response, PropertyDisplayPageViewModel model)
		{
			// The first poll only records the baseline and returns false. Later polls pass only
			// when both X and Y have moved beyond their deltas. For example, with a baseline X of
			// 100 and DeltaX 10, X must be above 110 or below 90, and Y must pass its own check
			// too.
			model.DisplayName = GetLanguageText(_currentTestScript.Response.Valuename);
			model.DisplayUnit = _currentTestScript.Response.Unit;
			var xdata = DiagUtil.GetDataBytes(response.PayLoads, _currentTestScript.Response.BytePosition,
				_currentTestScript.Response.ByteLength);
			var ydata = DiagUtil.GetDataBytes(response.PayLoads,
					_currentTestScript.Response.BytePosition2, _currentTestScript.Response.ByteLength2);
			var xcurrent = DiagUtil.ByteArray2Integer(xdata);
			var ycurrent = DiagUtil.ByteArray2Integer(ydata);
			model.DisplayValue = @"X : " + xcurrent + "  Y : " + ycurrent;
			if (model.InitXCoordinateValue < 0 || model.InitYCoordinateValue < 0)
			{
				model.InitXCoordinateValue = xcurrent;
				model.InitYCoordinateValue = ycurrent;
			}
			else
			{
				// An empty delta counts as 0, so any change on that axis is enough.
				long dxvalue = string.IsNullOrEmpty(_currentTestScript.Response.DeltaX) ? 0 : Convert.ToInt64(_currentTestScript.Response.DeltaX);
				long dyvalue = string.IsNullOrEmpty(_currentTestScript.Response.DeltaY) ? 0 : Convert.ToInt64(_currentTestScript.Response.DeltaY);
				if (xcurrent > model.InitXCoordinateValue + dxvalue || xcurrent < model.InitXCoordinateValue - dxvalue)
					if (ycurrent > model.InitYCoordinateValue + dyvalue || ycurrent < model.InitYCoordinateValue - dyvalue)
						return true;
			}
			return false;
		}

		/// <summary>
		/// Sends the TestScript request 
		/// </summary>
		async Task<ServiceLibResponseData> SendTestScriptRequest(string requestType = null)
		{
			// Without an explicit type, the script's CommandorFBKorMonitor value is used as the
			// request type.
			return await SendReqAndGetRespAsync(GetCurrentStepRequest(), GetCurrentStepResponse(),
				requestType == null ? _currentTestScript.CommandorFBKorMonitor : requestType);
		}

		/// <summary>
		/// Gets the test detail.
		/// </summary>
		/// <returns>The test detail.</returns>
		static TitleViewModel GetTestDetail()
		{
			// CurrentStep shows the already-incremented index, so it reads as the 1-based step
			// number. The model number is empty when no appliance identity is known.
			var titleViewModel = new TitleViewModel()
			{
				TestTitle = GetLanguageText(_currentTestScript.TestDetails.TestName),
				CurrentStep = _currentStep.ToString(),
				OfLabelText = @"Of",
				TotalStepCount = _testData.TestScripts.Length.ToString(),
				ModelNumber = (AppState.AppIdent == null) ? "" : AppState.AppIdent.ModelName
			};
			return titleViewModel;
		}

		/// <summary>
		/// Sends the init deinit request.
		/// </summary>
		/// <returns>The init deinit request.</returns>
		/// <param name="node">Node.</param>
		/// <param name="api">Api.</param>
		/// <param name="opcode">Opcode.</param>
		/// <param name="bytes">Bytes.</param>
		public async Task<bool> SendInitDeInitRequest(string node, string api, string opcode, string bytes)
		{
			// Node, API and opcode are hex text: "1A" becomes 26, and empty text becomes 0. The
			// request is sent as "CMD" with an empty response template, and only its success flag
			// is used.
			ServiceLibRequestData request = new ServiceLibRequestData()
			{
				Node = string.IsNullOrEmpty(node) ? (byte)0 : Convert.ToByte(node, 16),
				Api = string.IsNullOrEmpty(api) ? (byte)0 : Convert.ToByte(api, 16),
				OpCode = string.IsNullOrEmpty(opcode) ? (byte)0 : Convert.ToByte(opcode, 16),
				PayLoads = DiagUtil.GetBytes(bytes)
			};
			if ((await SendReqAndGetRespAsync(request, new ServiceLibResponseData(),"CMD")).IsResponseSuccess)
				return true;
			return false;
		}

		/// <summary>
		/// Gets the current step request.
		/// </summary>
		/// <returns>The current step request.</returns>
		static ServiceLibRequestData GetCurrentStepRequest()
		{
			ServiceLibRequestData request = new ServiceLibRequestData();
			request.Node = string.IsNullOrEmpty(_currentTestScript.Request.Node) ? (byte)0 : Convert.ToByte(_currentTestScript.Request.Node, 16);
			request.Api = string.IsNullOrEmpty(_currentTestScript.Request.API) ? (byte)0 : Convert.ToByte(_currentTestScript.Request.API, 16);
			request.OpCode = string.IsNullOrEmpty(_currentTestScript.Request.OPCode) ? (byte)0 : Convert.ToByte(_currentTestScript.Request.OPCode, 16);
			request.PayLoads = DiagUtil.GetBytes(_currentTestScript.Request.Bytes);	
			// ResponseTimeout is set only when TestTimeseconds parses as a whole number. "2.5"
			// fails this parse, so the request keeps its own timeout value.
			int defaultResponseTimeout = Settings.DefaultResponseTimeoutSeconds;

			if (_currentTestScript.TestDetails != null &&
				Int32.TryParse(_currentTestScript.TestDetails.TestTimeseconds, out defaultResponseTimeout))
			{
				request.ResponseTimeout = defaultResponseTimeout;
			}

			return request;
		}
	
		/// <summary>
		/// Gets the current step response.
		/// </summary>
		/// <returns>The current step response.</returns>
		static ServiceLibResponseData GetCurrentStepResponse()
		{
			// Builds the expected-response template from the script's Response section; its Node
			// is not set.
			return new ServiceLibResponseData()
			{
				Api = string.IsNullOrEmpty(_currentTestScript.Response.API) ? (byte)0 : Convert.ToByte(_currentTestScript.Response.API, 16),
				OpCode = string.IsNullOrEmpty(_currentTestScript.Response.OPCode) ? (byte)0 : Convert.ToByte(_currentTestScript.Response.OPCode, 16),
				PayLoads = DiagUtil.GetBytes(_currentTestScript.Response.Bytes)
			};
		}

		/// <summary>
		/// Inserts a new master into the DB and returns an Id
		/// </summary>
		public async System.Threading.Tasks.Task InsertMasterTable()
		{
			// The start and end dates are the same until ReportPageShown writes the real end date.
			_diagMaster = new ModelDiag()
			{
				AppLoginId = AppState.AppLoginId,
				DiagStartDate = _seqStartTime,
				DiagEndDate = _seqStartTime,
				ModelImportId = AppState.ModelImportId
			};

			// The returned id is kept for every step detail and the report.
			_modelDiagId = await _db.InsertModelDiagAsync(_diagMaster);
		}

		/// <summary>
		/// Sets the default page for jumbing test.
		/// </summary>
		public async System.Threading.Tasks.Task SetJumbingPage()
		{
			var welcomePageModel = new WelcomePageViewModel();
			// The Jumbing page receives an empty welcome model with no title or test details.
			await ShowPage<WelcomePageViewModel>(PageName.JumbingTestPage, welcomePageModel);
		}

		/// <summary>
		/// Fill the test steps.
		/// </summary>
		public System.Collections.Generic.List<JumbTestModel> FillTestSteps()
		{
			// Reads AppState.VSITestSteps directly rather than _testData. The list keeps script
			// order, and each entry is labelled with the test description, not the test name.
			var jumbTestModelList = new System.Collections.Generic.List<JumbTestModel>();
			foreach(var item in AppState.VSITestSteps.TestData.TestScripts)
			{
				var jumbTestModelItem = new JumbTestModel();
				var testName = GetLanguageText(item.TestDetails.DecriptionofTest);
				jumbTestModelItem.Step = item.Step;
				jumbTestModelItem.TestName = testName;
				jumbTestModelList.Add(jumbTestModelItem);
			}
			return jumbTestModelList;
		}

		/// <summary>
		/// All sequence state is static, so every instance created here drives the same shared run.
		/// </summary>
		public VSIDiagSequenceController() : base(null)
		{
		}
	}
}
