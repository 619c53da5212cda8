/*
 * Drives a screen where the user types model numbers into a list and then downloads data for each
 * one. ModelNumber filters keystrokes, and AddModelData appends an upper-cased, de-duplicated row
 * marked ADDED. DownloadModelData walks the list and downloads only rows still marked ADDED
 * through DownloadModelAndUpdateResultAsync, which writes the outcome into each row's
 * StatusMessage and ImportStatusImage. Those two fields are the shared state: DisplayAlert and
 * DeleteListItem read the image marker to decide whether a row shows its result or can be removed,
 * and whether removal also deletes its database data. ControlStateAtDownload locks the inputs for
 * a run and unlocks them when the run ends or stops early.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ServiceApp.Core.Common;
using ServiceApp.Core.Controller.Downloads;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel
{
    public class ServiceDataDownloadPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Marker stored in StatusMessage for a row that is waiting to be downloaded.
        /// DownloadModelData only downloads rows whose upper-cased message contains it, and a lost
        /// connection resets a row to it so the next run retries that row.
        /// </summary>
        readonly string _addModelStatusString = "ADDED";
        /// <summary>
        /// This string and the next three are values of ImportStatusImage; besides picking the
        /// row's image, they act as the row's state, which DisplayAlert and DeleteListItem compare
        /// against.
        /// </summary>
        readonly string _statusSuccessString = "status_success";
        readonly string _statusUpdateString = "status_update";
        readonly string _statusErrorString = "status_error";
        readonly string _deleteString = "delete";
        /// <summary>
        /// ModelNumber keeps its value here rather than in the base store and raises its own change
        /// notification.
        /// </summary>
        string modelNumber;

        public ServiceDataDownloadPageViewModel() : base()
        {
            IsAddModelBtnEnable = false;
            IsDownloadBtnVisibility = false;
            IsRetryEnabled = false;
            IsModelEntryEnabled = true;
            // Goes through the ModelNumber setter, which stores an empty string and leaves the add
            // button disabled.
            ModelNumber = string.Empty;
            // The ModelList setter sees an empty collection, so it hides the download button,
            // shows the no-data view and disables retry.
            ModelList = new ObservableCollection<ModelDataRecord>();
        }

        public string NoModelFoundDataText
        {
            get { return LocalizationResource.NoModelFoundDataText + " " + LocalizationResource.FullDownloadTabTitle + "."; }
        }

        public string ModelTabTitle
        {
            get { return LocalizationResource.ModelNumberTabTitle; }
        }

        public string EnterModelNumberPlaceHolder
        {
            get { return LocalizationResource.EnterModelNumberPlaceHolderText; }
        }

        public string ModelNumber
        {
            get
            {
                return modelNumber;
            }

            set
            {
                // Whitespace-only input clears the field. Otherwise the raw, untrimmed value is
                // kept only if Constants.AlphaNumeriRegex matches it, and a rejected value leaves
                // the previous text in place. Null input throws, since Trim is called before the
                // check.
                modelNumber = string.IsNullOrEmpty(value.Trim()) ? "" : Constants.AlphaNumeriRegex.IsMatch(value) ? value : modelNumber;

                // This setter only ever enables the add button; the only places that disable it
                // are the constructor and ControlStateAtDownload(false).
                if (!string.IsNullOrEmpty(modelNumber))
                {
                    IsAddModelBtnEnable = true;
                }

                // Raised even when the input was rejected, so bindings re-read the kept value.
                OnPropertyChanged("ModelNumber");
            }
        }

        public bool IsAddModelBtnEnable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsRetryEnabled
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsDownloadBtnVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsModelEntryEnabled
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string DownloadText
        {
            get { return LocalizationResource.DownloadButtonText; }
        }

        public bool IsNoDataViewVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<ModelDataRecord> ModelList
        {
            get
            {
                return GetValue<ObservableCollection<ModelDataRecord>>();
            }
            set
            {
                // A null assignment is ignored: nothing is stored and the flags keep their values.
                if (value != null)
                {
                    // Adding to or removing from the collection does not run this setter, so
                    // AddModelData and DeleteListItem update the flags themselves.
                    if (value.Count <= 0)
                    {
                        IsDownloadBtnVisibility = false;
                        IsNoDataViewVisibility = true;
                        IsRetryEnabled = false;
                    }
                    else
                    {
                        IsDownloadBtnVisibility = true;
                        IsNoDataViewVisibility = false;
                    }

                    SetValue(value);
                }
            }
        }

        /// <summary>
        /// Each read builds a new Command with no can-execute check.
        /// </summary>
        public ICommand AddModelClick
        {
            get { return new Command(AddModelData); }
        }

        public ICommand DownloadClick
        {
            get { return new Command(async () => await DownloadModelData()); }
        }

        /// <summary>
        /// The command parameter is expected to be the tapped ModelDataRecord, which DisplayAlert
        /// casts.
        /// </summary>
        public ICommand ShowDownloadDetails
        {
            get { return new Command(DisplayAlert); }
        }

        public void AddModelData()
        {
            // Whitespace-only input adds nothing, but the entry is still cleared below.
            if (!string.IsNullOrWhiteSpace(ModelNumber))
            {

                //check for duplicate model no in the list
                if (!ModelList.Any(p => p.ModelNo.ToUpperInvariant() == ModelNumber.ToUpperInvariant()))
                {
                    // The duplicate check ignores case and the row is stored upper-cased, so
                    // entering "ab12" when "AB12" is listed shows the duplicate error. A new row
                    // starts with the delete image and the ADDED message, which makes it removable
                    // and eligible for the next download run.
                    ModelDataRecord modelData = new ModelDataRecord()
                    {
                        ModelNo = ModelNumber.ToUpperInvariant(),
                        ImportStatusImage = _deleteString,
                        IsDownloading = false,
                        StatusMessage = _addModelStatusString
                    };

                    ModelList.Add(modelData);
                    IsDownloadBtnVisibility = true;
                    // Add does not run the ModelList setter, so the no-data flag is set here from
                    // the new count.
                    if (ModelList.Count == 0)
                    {
                        IsNoDataViewVisibility = true;
                    }
                    else
                    {
                        IsNoDataViewVisibility = false;
                    }
                }
                else
                {
                    AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText, LocalizationResource.DuplicateModelNumberErrorMessage, null);
                }
            }

            // Cleared through the setter in every case, including a duplicate or blank entry.
            ModelNumber = string.Empty;
        }

        public async Task DownloadModelData()
        {
            // The run goes ahead only when EventDebouncer.ShouldBounce returns true for this key.
            if (EventDebouncer.ShouldBounce("SingleDownloadClick"))
            {
                if (ModelList.Count > 0)
                {
                    // Hidden before the reachability check is awaited; each return path below
                    // makes it visible again through ControlStateAtDownload(true).
                    IsDownloadBtnVisibility = false;
                    //Check Internet connection before proceeding
                    if (await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable())
                    {
                        DownloadResultStatus isDownloaded = DownloadResultStatus.Cancelled;
                        // Locks the entry, add, download and retry controls for the rest of the
                        // run.
                        ControlStateAtDownload(false);

                        foreach (var applianceRec in ModelList)
                        {
                            AppFactory.Resolve<ILoggerService>().LogInfo("Model To be download is : " + applianceRec.ModelNo);

                            // Only rows still marked ADDED are downloaded, so rows whose message
                            // has been replaced with a download result are skipped, and a later
                            // run picks up only what is left.
                            if (applianceRec.StatusMessage.ToUpperInvariant().Contains(_addModelStatusString))
                            {
                                //Set IsDownloading to true (ProgressBar shown to user)
                                AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() =>
                                {
                                    applianceRec.IsDownloading = true;
                                });

                                // Success here also covers Updated, AlreadyExists and the two
                                // not-on-server results. DownloadModelAndUpdateResultAsync records
                                // each of these on the row and maps it to Success, so the loop
                                // moves on to the next row.
                                isDownloaded = await DownloadModelAndUpdateResultAsync(applianceRec);

                                switch (isDownloaded)
                                {
                                    case DownloadResultStatus.Success:
                                        AppFactory.Resolve<ILoggerService>().LogInfo("Model Downloaded SuccessFully.");
                                        break;

                                    // Session expired: the run stops, later rows stay marked
                                    // ADDED, and the popups are cleared before the session error
                                    // is shown.
                                    case DownloadResultStatus.UnAuthorised:
                                        AppFactory.Resolve<ILoggerService>().LogError(nameof(DownloadModelData) + "() - Session Expired. Login again to continue");
                                        applianceRec.IsDownloading = false;
                                        await SessionExpiredHandling();
                                        ControlStateAtDownload(true);
                                        return;


                                    // Returned only when a failed download finds the server
                                    // unreachable; that row has already been reset to ADDED, so
                                    // the next run retries it.
                                    case DownloadResultStatus.NoInternet:
                                        AppFactory.Resolve<ILoggerService>().LogError(nameof(DownloadModelData) + "() - No Internet connection.");
                                        applianceRec.IsDownloading = false;
                                        await NoInternetPopup();
                                        ControlStateAtDownload(true);
                                        return;

                                    // The row already shows the server error and the error image;
                                    // later rows stay marked ADDED.
                                    case DownloadResultStatus.Failed:
                                        AppFactory.Resolve<ILoggerService>().LogInfo(nameof(DownloadModelData) + "() - Failed to download data.");
                                        applianceRec.IsDownloading = false;
                                        ControlStateAtDownload(true);
                                        return;

                                    // Any other status is logged and ends the run the same way as
                                    // a failure.
                                    default:
                                        AppFactory.Resolve<ILoggerService>().LogError(nameof(DownloadModelData) + "() - Status Not handled. DownloadResultStatus : " + isDownloaded);
                                        applianceRec.IsDownloading = false;
                                        ControlStateAtDownload(true);
                                        return;
                                }
                                //Set IsDownloading to false
                                applianceRec.IsDownloading = false;

                            }


                        }
                    }
                    else
                    {
                        // No download was attempted, so every row keeps its current markers.
                        await NoInternetPopup();
                    }

                    // Reached when the loop finishes or the server check fails; the early returns
                    // in the switch unlock the controls themselves.
                    ControlStateAtDownload(true);
                }
                else
                {
                    // Reached with an empty list; nothing is downloaded and the download button
                    // stays hidden.
                    await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.ErrorText, LocalizationResource.NoModelNumberErrorMessage, null);
                }
            }
        }

        async Task<DownloadResultStatus> DownloadModelAndUpdateResultAsync(ModelDataRecord modelDatarec)
        {
            // The default covers any status without a case below: the row is left untouched and
            // the caller treats the result as a failure.
            DownloadResultStatus returnStatus = DownloadResultStatus.Failed;

            //Call download helper to handle the webservice call along with the response.
            DownloadFileRecord downloadData = await DownloadFactory.GetModelInstance().ModelDataDownloadAsync(modelDatarec.ModelNo);

            // Records the outcome on the row and maps it to one of the four results the caller
            // handles: Success, UnAuthorised, NoInternet or Failed.
            switch (downloadData.Status)
            {
                case DownloadResultStatus.Success:
                    returnStatus = DownloadResultStatus.Success;
                    PopulateModelDownloadDetail(modelDatarec, LocalizationResource.DownloadFileSuccessMessage, _statusSuccessString);
                    break;

                case DownloadResultStatus.Updated:
                    returnStatus = DownloadResultStatus.Success;
                    PopulateModelDownloadDetail(modelDatarec, LocalizationResource.DownloadFileSuccessMessage, _statusUpdateString);
                    break;

                case DownloadResultStatus.AlreadyExists:
                    returnStatus = DownloadResultStatus.Success;
                    PopulateModelDownloadDetail(modelDatarec, LocalizationResource.FileAlreadyDownloaded, _statusSuccessString);
                    break;

                // Reported as Success so the run continues, but the row gets the not-available
                // message and the error image, which lets DisplayAlert offer its removal.
                case DownloadResultStatus.ModelNotExistsInServer:
                case DownloadResultStatus.NoModelInRegion:
                    returnStatus = DownloadResultStatus.Success;
                    PopulateModelDownloadDetail(modelDatarec, LocalizationResource.NoModelAvailableInServerErrorMessage, _statusErrorString);
                    break;

                // The row is not touched, so it stays marked ADDED.
                case DownloadResultStatus.UnAuthorised:
                    //Call Only for SessionExpired (and dont call with any other condition)
                    returnStatus = DownloadResultStatus.UnAuthorised;
                    break;

                case DownloadResultStatus.Failed:
                    PopulateModelDownloadDetail(modelDatarec, LocalizationResource.ServerErrorText, _statusErrorString);
                    // The row is first marked with the server error. If the server is then
                    // unreachable, the row is reset to ADDED with the delete image and NoInternet
                    // is returned, so the run stops and the row is retried later. Otherwise the
                    // error stays and Failed is returned.
                    if (!await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable())
                    {
                        PopulateModelDownloadDetail(modelDatarec,_addModelStatusString, _deleteString);
                        returnStatus = DownloadResultStatus.NoInternet;
                    }
                    break;
            }

            return returnStatus;
        }

        /// <summary>
        /// Both fields are set together because DisplayAlert and DeleteListItem read the pair as
        /// the row's state.
        /// </summary>
        void PopulateModelDownloadDetail(ModelDataRecord modelDatarec, string statusMsg, string statusImage)
        {
            modelDatarec.StatusMessage = statusMsg;
            modelDatarec.ImportStatusImage = statusImage;
        }

        async Task SessionExpiredHandling()
        {
            //To avoid conflict in login success and session expired handling, removing popups before login.
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () => 
            {
                await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
            });

            // Runs only after the popups are cleared. It stores Constants.FALSE under
            // Constants.LOGIN_SCREEN, then shows the session error, whose OK opens the login page
            // through SessionExpiredOkCall.
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.GetDb().InsertPreference(Constants.LOGIN_SCREEN, Constants.FALSE);
                await AppFactory.Resolve<IPopupService>().ShowError(LocalizationResource.SessionInvalidErrorMessage, LocalizationResource.InvalidSessionDescription, SessionExpiredOkCall);
            });
        }

        async Task NoInternetPopup()
        {
            //To avoid conflict in download and download information popup, removing popups before download popup.
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().RemoveAllOpenPopUps();
            });

            // Shown only after the clearing step has completed.
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.InternetErrorMessageText, null, true);
            });
        }

        /// <summary>
        /// Passed as the session-error popup's callback; being async void, it returns to that
        /// caller before navigation finishes.
        /// </summary>
        async void SessionExpiredOkCall()
        {
            await AppFactory.Resolve<INavigationService>().ShowPage(PageName.LoginPage, DiagFunctionality.Diagnosis);
        }

        /// <summary>
        /// Invoked from the remove confirmation in DisplayAlert, with the row as its argument. A
        /// row being downloaded is never removed, and a row with the delete image only leaves the
        /// list. A row with the error image also has its data deleted from the database for the
        /// current region, and it stays listed if that delete reports nothing removed.
        /// </summary>
        async void DeleteListItem(object e)
        {
            ModelDataRecord model = (ModelDataRecord)e;
            if (model != null)
            {
                //check for downloding status and only include if false
                if (!model.IsDownloading)
                {
                    if (model.ImportStatusImage == _deleteString)
                    {
                        // Single expects exactly one row with this ModelNo; the duplicate check in
                        // AddModelData keeps model numbers unique.
                        ModelList.Remove(ModelList.Single(s => s.ModelNo == model.ModelNo));
                        if (ModelList.Count == 0)
                        {
                            IsNoDataViewVisibility = true;
                        }
                        else
                        {
                            IsNoDataViewVisibility = false;
                        }
                    }
                    else if (model.ImportStatusImage == _statusErrorString)
                    {
                        //remove the item from database if error occurs in respective model download
                        int status = await AppFactory.GetDb().DeleteModelImportDataAsync(model.ModelNo, AppState.RegionId);
                        // A positive count means the database delete removed something; zero keeps
                        // the row and shows a warning instead.
                        if (status > 0)
                        {
                            ModelList.Remove(ModelList.Single(s => s.ModelNo == model.ModelNo));
                        }
                        else
                        {
                            await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.DownloadedItemNotDeleteErrorMessage, null, true);
                        }

                        if (ModelList.Count == 0)
                        {
                            IsNoDataViewVisibility = true;
                        }
                        else
                        {
                            IsNoDataViewVisibility = false;
                        }
                    }
                    else
                    {
                        // Rows with the success or update image cannot be removed from this
                        // screen.
                        await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.DownloadedItemNotDeleteErrorMessage, null, true);
                    }
                }
                else
                {
                    await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Warning, LocalizationResource.DownloadedItemNotDeleteErrorMessage, null, true);
                }

                // Hides the download button once the last row is gone, because Remove does not run
                // the ModelList setter.
                if (ModelList.Count <= 0)
                {
                    IsDownloadBtnVisibility = false;
                }
            }
        }

        /// <summary>
        /// Shows the download status of a model, or offers to remove it.
        /// </summary>
        public void DisplayAlert(object e)
        {
            // Taps are ignored while the download button is hidden, and that includes the whole
            // download run, so removal is not offered during a run.
            if (IsDownloadBtnVisibility)
            {
                ModelDataRecord model = (ModelDataRecord)e;

                // The image marker picks the popup: rows with the update or success image show
                // their message, and rows with the delete or error image offer removal.
                if (model.ImportStatusImage.Equals(_statusUpdateString))
                {
                    AppFactory.Resolve<IPopupService>().ShowSuccess(LocalizationResource.OperationSuccessText, model.StatusMessage, null);
                }
                else if (!model.ImportStatusImage.Equals(_statusSuccessString))
                {
                    // A row still marked ADDED has no result message, so its model number is shown
                    // instead; an error row shows its error text.
                    string modelInfo = model.StatusMessage.Equals(_addModelStatusString) ? model.ModelNo : model.StatusMessage;
                    AppFactory.Resolve<IPopupService>().ShowConfirmationAlert(LocalizationResource.RemoveModelNumber, modelInfo, () => DeleteListItem(e), null, true);
                }
                else
                {
                    AppFactory.Resolve<IPopupService>().ShowSuccess(LocalizationResource.OperationSuccessText, model.StatusMessage, null);
                }
            }
        }

        /// <summary>
        /// false locks every input for a download run; true restores all of them, including retry
        /// and the download button, whatever the list holds.
        /// </summary>
        void ControlStateAtDownload(bool value)
        {
            IsDownloadBtnVisibility = value;
            IsAddModelBtnEnable = value;
            IsModelEntryEnabled = value;
            IsRetryEnabled = value;
        }
    }


    /// <summary>
    /// One row of the download list. StatusMessage and ImportStatusImage, which the view model
    /// reads and writes, are inherited. Of the members declared here, only IsDownloading goes
    /// through the base store; the auto-properties raise no change notifications.
    /// </summary>
    public class ModelDataRecord : DownloadBase
    {
        public string ModelNo { get; set; }

        public string Version { get; set; }      

        public bool IsDeleteInsert { get; set; }

        /// <summary>
        /// Local path where the file has been saved.
        /// </summary>
        /// <value>The local path.</value>
        public string LocalPath { get; internal set; }

        /// <summary>
        /// True while the model is being downloaded; the UI shows a progress bar for the list item.
        /// </summary>
        public bool IsDownloading
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
    }
}
