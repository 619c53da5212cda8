/*
 * Runs a full download of the current region's data (service module firmware first, then every
 * model in the region) and exposes the progress, counters and button states the download screen
 * binds to. A run starts from DownloadClick or PopupRetryClick, or from the constructor when
 * AppFactory.RegionTrue is set. CheckForUpdate asks the server whether the stored region is
 * current and keeps the returned record in _serverRegionRec. DownloadRegionData later uses that
 * record to save the region hash once every model has downloaded. DownloadText doubles as a mode
 * flag: while it holds the retry text, the download button runs CheckForUpdate instead of
 * downloading, and DownloadRegionData does not open the details popup again.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using ServiceApp.Core.Common;
using ServiceApp.Core.Controller.Downloads;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;

namespace ServiceApp.Core.ViewModel
{
	public class FullRegionDownloadViewModel : DownloadBase
	{
		/// <summary>
		/// Region record from the last update check; DownloadRegionData fetches it itself when no
		/// check has run yet, then uses its short name and hash to mark the region as downloaded.
		/// </summary>
		IServerRegionRecord _serverRegionRec;
		/// <summary>
		/// Set once a firmware step succeeds and never cleared, so a retry on the same instance
		/// skips straight to the models.
		/// </summary>
		bool _isSMFirmwareSuccess;

		public FullRegionDownloadViewModel()
		{
			DownloadText = Resources.Strings.LocalizationResource.DownloadButtonText;
			IsDownloadBtnEnabled = false;
			IsRequestCancelled = false;
			IsDownloadInProgress = false;

			// InitDownload is async void, so the constructor returns before any download started
			// here finishes.
			InitDownload();
		}

		public string DownloadTitle
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public string DownloadText
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public bool IsDownloadBtnEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public string FullDownloadTabTitle
		{
			get { return Resources.Strings.LocalizationResource.FullDownloadTabTitle; }
		}

		public bool IsUpdateAvailable
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsModelsAvailableInRegion
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsProgressVisible
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public string DownloadPercentage
		{
			get { return GetValue<string>("DownloadPercentage"); }
			set { SetValue(value); }
		}

		public float ProgressValue
		{
			get { return GetValue<float>(); }
			set { SetValue(value); }
		}

		public bool DownloadStatus
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsRetryCancelBtnEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsCancelBtnEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsDescriptionRegionEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsDescriptionRegionButtonEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public string NoOfFilesDisplayText
		{
			get { return Resources.Strings.LocalizationResource.Nooffilesdownloaded+" : "; }
		}

		public string NoOfFilesFailedDisplayText
		{
			get { return Resources.Strings.LocalizationResource.Nooffaileddownloads+" : "; }
		}

		public int NoOfFiles
		{
			get { return GetValue<int>(); }
			set { SetValue(value); }
		}

		public int NoOfFilesFailed
		{
			get { return GetValue<int>(); }
			set { SetValue(value); }
		}

		public string NoOfFilesText
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public bool IsRequestCancelled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsDownloadInProgress
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public System.Windows.Input.ICommand DownloadClick
		{
			// Each read of this property builds a new Command that runs the download flow.
			get { return new Command(async () => await DownloadButtonClicked()); }
		}

		public System.Windows.Input.ICommand PopupRetryClick
		{
			get { return new Command(async () => await PopupRetryButtonClicked()); }
		}

		async void InitDownload()
		{
			// RegionTrue is cleared only after the download started here has finished, so the
			// auto-start runs once per set of the flag.
			if (AppFactory.RegionTrue)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("Download Initiated - First time login.");
				IsProgressVisible = true;
				IsDownloadInProgress = true;
				await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () => await DownloadButtonClicked());
				AppFactory.RegionTrue = false;
			}
		}

		async Task DownloadButtonClicked()
		{
			// The click is dropped when ShouldBounce returns false for this key.
			if (!EventDebouncer.ShouldBounce("FullDownloadbtnClicked"))
				return;

			IsDownloadInProgress = true;
			// After a failure or cancel, SetControlsDownloadCancelled or
			// NoInternetHandling_CheckUpdates leave the retry text here, so this press rechecks
			// for updates rather than downloading.
			if (DownloadText == Resources.Strings.LocalizationResource.RetryButtonText)
			{
				await CheckForUpdate();
				return;
			}
			PopulateControlsInit();
			await DownloadRegionData();

		}

		/// <summary>
		/// Used from the details popup, which is already open, so the retry text is set before
		/// downloading to stop DownloadRegionData from opening a second popup.
		/// </summary>
		async Task PopupRetryButtonClicked()
		{
			if (!EventDebouncer.ShouldBounce("PopupRetrybtnClicked"))
				return;

			PopulateControlsInit();
			IsDownloadInProgress = true;
			DownloadText = Resources.Strings.LocalizationResource.RetryButtonText;
			await DownloadRegionData();
		}

		public async Task CheckForUpdate()
		{
			AppFactory.Resolve<ILoggerService>().LogInfo("Checking for updates...");
			DownloadTitle = Resources.Strings.LocalizationResource.FullDownloadTitle;
			IsDownloadBtnEnabled = false;
			IsProgressVisible = false;
			await AppFactory.Resolve<IPopupService>().ShowLoader("#deb11a");

			// The loader is hidden on both the reachable and unreachable branches before the
			// method continues.
			if (await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false))
			{
				DownloadText = Resources.Strings.LocalizationResource.DownloadButtonText;
				_serverRegionRec = await DownloadFactory.GetRegionInstance().CheckForUpdatesAsync(AppState.Region);
				AppFactory.Resolve<ILoggerService>().LogInfo("Region Update Result : " + _serverRegionRec.ServerModelstatus);

				switch (_serverRegionRec.ServerModelstatus)
				{
					case ServerModelStatus.Nochange:
						DownloadTitle = Resources.Strings.LocalizationResource.FileAlreadyDownloaded;
						break;
					case ServerModelStatus.UnAuthorised:
						await SessionExpiredHandling();
						break;
					case ServerModelStatus.NoModelsInRegion:
						DownloadTitle = Resources.Strings.LocalizationResource.NoModelsAvailableForDownloadErrorText;
						break;
					case ServerModelStatus.Error:
						DownloadTitle = Resources.Strings.LocalizationResource.ServerErrorText;
						// Also switches the button to retry mode and enables it, so the next press
						// runs this check again.
						NoInternetHandling_CheckUpdates();
						break;
					case ServerModelStatus.Insert:
					case ServerModelStatus.Update:
						DownloadTitle = Resources.Strings.LocalizationResource.UpdateRegion;
						// Insert and Update are the only results that enable the download button.
						IsDownloadBtnEnabled = true;
						break;
				}
				await AppFactory.Resolve<IPopupService>().HideLoader();
			}
			else
			{
				await AppFactory.Resolve<IPopupService>().HideLoader();
				NoInternetHandling_CheckUpdates();
			}
			IsDownloadInProgress = false;
		}

		async Task DownloadRegionData()
		{
			IsDownloadBtnEnabled = false;
			IsRequestCancelled = false;
			AppFactory.Resolve<ILoggerService>().LogInfo("Download Region Data Initiated.");

			if (await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false))
			{
				InitializeValue(true);
				// The retry text means the details popup is already open (popup retry), so it is
				// not shown again.
				if (DownloadText != Resources.Strings.LocalizationResource.RetryButtonText)
					await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(
						async () => await AppFactory.Resolve<IPopupService>().ShowDownloadDetails(DownloadTitle, null, null, this));

				#region Service Module Firmware Download - Start
				if (!_isSMFirmwareSuccess)
				{
					_isSMFirmwareSuccess = await DownloadServiceModuleFirmware();
					// A failed firmware step ends the run only when the server is unreachable; if
					// the server is still reachable, the models are downloaded anyway.
					if (!_isSMFirmwareSuccess && !await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false))
					{
						await NoInternetHandling_DownloadAsync();
						return;
					}
				}
				#endregion Service Module Firmware Download - End


				ServerModelRecord serverModelRec = await DownloadFactory.GetRegionInstance().GetRegionModelsAsync(AppState.Region);
				if (serverModelRec.Status == DownloadResultStatus.Failed)
				{
					await NoInternetHandling_DownloadAsync();
					return;
				}

				NoOfFiles = serverModelRec.modelHashes.Length;
				DownloadResultStatus downloadDBResult = await DownloadModelsDataAsync(serverModelRec.modelHashes);
				IsDescriptionRegionEnabled = true;
				IsDescriptionRegionButtonEnabled = true;

				AppFactory.Resolve<ILoggerService>().LogInfo("Download Region Data Completed. Result : " + downloadDBResult);
				switch (downloadDBResult)
				{
					case DownloadResultStatus.Success:
					case DownloadResultStatus.Updated:
						DownloadPercentage = Resources.Strings.LocalizationResource.CompletedText;
						// A run started by the first-login path or the popup retry has no stored
						// record, so it is fetched here before the hash is saved.
						if(_serverRegionRec == null)
							_serverRegionRec = await DownloadFactory.GetRegionInstance().CheckForUpdatesAsync(AppState.Region);
						await DownloadFactory.GetRegionInstance().InsertOrUpdateRegionHashAsync(_serverRegionRec.regionShortName, AppState.Region, _serverRegionRec.regionHash, true);
						break;
					case DownloadResultStatus.NoModelInRegion:
						DownloadPercentage = Resources.Strings.LocalizationResource.NoModelsAvailableForDownloadErrorText;
						break;
					case DownloadResultStatus.Cancelled:
						SetControlsDownloadCancelled();
						break;
					case DownloadResultStatus.UnAuthorised:
						await SessionExpiredHandling();
						break;
					case DownloadResultStatus.Failed:
						await FailedHandlingAsync();
						break;
				}

			}
			else
			{
				await NoInternetHandling_DownloadAsync();
			}
			IsProgressVisible = false;
			IsDownloadInProgress = false;
		}

		/// <summary>
		/// Downloads the given models one after another and returns NoModelInRegion for an empty
		/// array, Cancelled, the first UnAuthorised or Failed status, or Success. NoOfFiles must
		/// already hold the array length; the caller sets it just before.
		/// </summary>
		async Task<DownloadResultStatus> DownloadModelsDataAsync(ModelRec[] modelRecArray)
		{
			int currentCount = 0;
			DownloadResultStatus returnStatus = DownloadResultStatus.Success;

			if (modelRecArray.Length == 0)
				return DownloadResultStatus.NoModelInRegion;

			foreach (var model in modelRecArray)
			{
				// Cancellation is checked only between models, so a model download already under
				// way runs to completion.
				if (IsRequestCancelled)
				{
					return DownloadResultStatus.Cancelled;
				}

				// The count and all progress values are updated before the model is downloaded.
				// For example, with 4 models the second pass gives currentCount 2, NoOfFilesFailed
				// 2, ProgressValue 0.5 and the text "2 <of> 4 <model>".
				if (currentCount <= NoOfFiles)
				{
					currentCount++;
				}

				NoOfFilesFailed = ((NoOfFiles - currentCount) > 0) ? (NoOfFiles - currentCount) : 0;
				ProgressValue = CalculatePercentage(currentCount, NoOfFiles);
				NoOfFilesText = currentCount.ToString() + " " + Resources.Strings.LocalizationResource.OfTextDiagTestNumber + " " + NoOfFiles.ToString() + " " + Resources.Strings.LocalizationResource.ModelText;

				AppFactory.Resolve<ILoggerService>().LogInfo("FullRegionDownloadViewModel - DownloadModelsDataAsync() Model To be downloaded : " + model.modelNumber);
				// A model with a blank number or hash is logged and skipped but still counted in
				// the progress.
				if (string.IsNullOrWhiteSpace(model.modelNumber) || string.IsNullOrWhiteSpace(model.modelHash))
				{
					AppFactory.Resolve<ILoggerService>().LogError("FullRegionDownloadViewModel - DownloadModelsDataAsync() Model hash is Empty");
					continue;
				}
				var modelRec= await DownloadFactory.GetModelInstance().ModelDataDownloadAsync(model.modelNumber, model.modelHash);

				// Any status other than UnAuthorised or Failed lets the loop go on to the next
				// model.
				if (modelRec.Status == DownloadResultStatus.UnAuthorised ||
					modelRec.Status == DownloadResultStatus.Failed)
					return modelRec.Status;
			}
			return returnStatus;
		}

		async Task SessionExpiredHandling()
		{
			// Open popups are removed first so the session error shows on its own; the login flag
			// is written before the error appears.
			await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () => await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps());

			await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
			{
				await AppFactory.GetDb().InsertPreference(Constants.LOGIN_SCREEN, Constants.FALSE);
				await AppFactory.Resolve<IPopupService>().ShowError(Resources.Strings.LocalizationResource.SessionInvalidErrorMessage,
					Resources.Strings.LocalizationResource.InvalidSessionDescription, SessionExpiredOkCall);
			});
		}

		/// <summary>
		/// Runs when the session error is dismissed and sends the user to the login page.
		/// </summary>
		async void SessionExpiredOkCall()
		{
			await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
				await AppFactory.Resolve<INavigationService>().ShowPage(PageName.LoginPage, DiagFunctionality.Diagnosis));
		}

		/// <summary>
		/// Resets the progress area at the start of a reachable run; DownloadTitle is cleared and
		/// the status message set to the download error text.
		/// </summary>
		private void InitializeValue(bool value)
		{
			IsCancelBtnEnabled = value;
			DownloadTitle = string.Empty;
			IsProgressVisible = value;
			DownloadStatus = value;
			ProgressValue = 0;
			DownloadPercentage = Resources.Strings.LocalizationResource.PleaseWaitText;
			StatusMessage = Resources.Strings.LocalizationResource.DownloadError;
		}

		/// <summary>
		/// Only raises the flag and updates the text; DownloadModelsDataAsync stops before the next
		/// model, and DownloadRegionData then sets the retry controls.
		/// </summary>
		public void CancelDownload()
		{
			DownloadPercentage = Resources.Strings.LocalizationResource.CancelProgressText;
			IsRequestCancelled = true;
			IsCancelBtnEnabled = false;
		}

		/// <summary>
		/// Clears counters and result flags before a new run so values from the last run are not
		/// shown.
		/// </summary>
		private void PopulateControlsInit()
		{
			DownloadPercentage = Resources.Strings.LocalizationResource.PleaseWaitText;
			DownloadStatus = false;
			IsDownloadBtnEnabled = false;
			IsRetryCancelBtnEnabled = false;
			IsDescriptionRegionEnabled = false;
			IsDescriptionRegionButtonEnabled = false;
			IsModelsAvailableInRegion = true;
			ProgressValue = 0;
			IsProgressVisible = true;
			NoOfFiles = 0;
			NoOfFilesFailed = 0;
			NoOfFilesText = "";
		}

		/// <summary>
		/// Returns a fraction from 0 to 1, not a percent; the integer division truncates first. For
		/// example, 1 of 3 gives 100/3 = 33, then 0.33. A zero result becomes 0.01. totalCount is
		/// never zero here because empty model lists return earlier.
		/// </summary>
		private float CalculatePercentage(int currentValue, int totalCount)
		{
			float percent = (float)(currentValue * 100 / totalCount * 0.01);
			if (percent == 0)
			{
				percent = (float)0.01;
			}
			return percent;
		}

		async Task<bool> DownloadServiceModuleFirmware()
		{
			// NoOfFilesText shows the firmware step until DownloadModelsDataAsync overwrites it
			// with model counts.
			NoOfFilesText = Resources.Strings.LocalizationResource.ServiceModuleFirmwareFileUpdateCheck;
			ServiceModuleDetails smDetails = await DownloadFactory.GetSMFirmwareDownloader().GetServiceModuleStatusAsync();
			// Nochange counts as success. Insert (no firmware stored yet), Update and Error attempt
			// the download, and any other status returns false.
			if (smDetails.Status == ServerModelStatus.Nochange)
			{
				return true;
			}
			else if (smDetails.Status == ServerModelStatus.Insert || smDetails.Status == ServerModelStatus.Update || smDetails.Status == ServerModelStatus.Error)
			{
				AppFactory.Resolve<ILoggerService>().LogInfo("FullRegionDownloadViewModel::DownloadServiceModuleFirmware(), Service Module Firmware Download Started");
				NoOfFilesText = Resources.Strings.LocalizationResource.ServiceModuleFirmwareDownloading;
				var result = await DownloadFactory.GetSMFirmwareDownloader().DownloadSMFirmwareFileAsync(smDetails);
				AppFactory.Resolve<ILoggerService>().LogInfo("FullRegionDownloadViewModel::DownloadServiceModuleFirmware(), Service Module Firmware Download Status : " + result.ToString());
				return result;
			}
			return false;
		}

		/// <summary>
		/// Puts the button in retry mode and enables it, so the next press repeats the update
		/// check.
		/// </summary>
		private void NoInternetHandling_CheckUpdates()
		{
			IsDownloadBtnEnabled = true;
			DownloadText = Resources.Strings.LocalizationResource.RetryButtonText;
			DownloadTitle = Resources.Strings.LocalizationResource.InternetErrorMessageText;
			AppFactory.Resolve<ILoggerService>().LogInfo(Resources.Strings.LocalizationResource.InternetErrorMessageText);
		}

		async Task NoInternetHandling_DownloadAsync()
		{
			// Reachability is checked again to tell a lost connection apart from a server-side
			// failure.
			if (!await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false))
			{
				DownloadPercentage = Resources.Strings.LocalizationResource.InternetErrorMessageText;
			}
			else
			{
				DownloadPercentage = Resources.Strings.LocalizationResource.ServerErrorText;
			}
			IsProgressVisible = false;
			IsRetryCancelBtnEnabled = true;
			// Enables retry and the description button so the user can try again from the popup.
			IsDescriptionRegionButtonEnabled = true;
			NoOfFilesText = "";
			AppFactory.Resolve<ILoggerService>().LogInfo(Resources.Strings.LocalizationResource.InternetErrorMessageText);
		}

		/// <summary>
		/// Same controls as a cancel, but the error text is replaced with the internet message when
		/// the server is now unreachable.
		/// </summary>
		async Task FailedHandlingAsync()
		{
			SetControlsDownloadCancelled();
			if (!await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(false))
			{
				DownloadPercentage = Resources.Strings.LocalizationResource.InternetErrorMessageText;
			}
		}
		/// <summary>
		/// Leaves the retry text on the button, so the next DownloadClick runs CheckForUpdate
		/// before any new download.
		/// </summary>
		void SetControlsDownloadCancelled()
		{
			DownloadPercentage = Resources.Strings.LocalizationResource.DownloadError;
			DownloadText = Resources.Strings.LocalizationResource.RetryButtonText;
			IsProgressVisible = false;
			IsRetryCancelBtnEnabled = true;
		}
	}
}
