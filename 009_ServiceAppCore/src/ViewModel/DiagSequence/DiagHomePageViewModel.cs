/*
 * Drives the diagnosis home screen: each action button records which functionality was picked,
 * checks for a Wi-Fi connection unless the mock service library is enabled, and asks for
 * confirmation before moving on. Confirming runs GoNext, which first applies the mock and
 * simulated-disconnect settings and then opens the device connection page with the chosen
 * functionality. The advanced features button skips the Wi-Fi check and the confirmation.
 * FunctionalityEnable reads the imported test script, setting and firmware records for
 * ModelImportId into the shared AppState.AppIdent, and sets button visibility and labels from what
 * it finds.
 */
namespace ServiceApp.Core.ViewModel.DiagSequence
{
    using System;
    using System.Windows.Input;
    using ServiceApp.Core.Common;
    using ServiceApp.Core.Interface;
    using ServiceApp.Core.Model;
    using ServiceApp.Core.Resources.Strings;
    using Xamarin.Forms;

    using static ServiceApp.Core.Common.AppState;

    public class DiagHomePageViewModel : DiagSequenceViewModelBase
    {
        /// <summary>
        /// Action chosen by the last button tap. It is set before the confirmation popup opens and
        /// read later by GoNext, so each handler must assign it before calling IsWifiEnabled.
        /// </summary>
        private DiagFunctionality _functionality;

        /// <summary>
        /// All four action buttons start visible. FunctionalityEnable later hides the diagnosis,
        /// setting or firmware button when no matching record exists; the appliance data button is
        /// not changed anywhere else in this class.
        /// </summary>
        public DiagHomePageViewModel()
        {
            this.DiagnosisVisiblity = true;
            this.SettingVisiblity = true;
            this.FirmwareUpdateVisiblity = true;
            this.ApplianceDataUpdateVisiblity = true;
        }

        /// <summary>
        /// Each command property builds a new Command on every read, bound to the private handler
        /// below.
        /// </summary>
        public ICommand CmdCopyToClipBoard => new Command(this.CopyToClipBoard);

        public ICommand CmdDiagnostics => new Command(this.Diagnostics);

        public ICommand CmdFirmwareUpdate => new Command(this.FirmwareUpdate);

        public ICommand CmdSettingUpdate => new Command(this.SettingUpdate);

        public ICommand CmdApplianceDataUpdate => new Command(this.ApplianceDataUpdate);

        public ICommand CmdAdvancedFeatures => new Command(async () => await this.AdvancedFeatures());

        private void CopyToClipBoard()
        {
            // Copies AppIdent.ModelName to the clipboard and shows a toast. Any exception from
            // resolving the service or from these calls is logged and not rethrown.
            try
            {
                var clipBoardService = DependencyService.Get<IClipboardService>();
                clipBoardService?.CopyToClipboard(AppIdent.ModelName);
                clipBoardService.ShowToastMessage(LocalizationResource.CopiedText);
            }
            catch (System.Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError(nameof(DiagHomePageViewModel) + "::CopyToClipBoard().", ex);
            }
        }

        private void Diagnostics()
        {
            // Continues only when EventDebouncer.ShouldBounce returns true for this handler's
            // name. The same guard opens every action handler in this class except
            // CopyToClipBoard.
            if (!EventDebouncer.ShouldBounce(nameof(this.Diagnostics)))
            {
                return;
            }

            // Stored before the Wi-Fi check because the confirmation popup calls GoNext later, and
            // GoNext reads this field to choose what to open.
            this._functionality = DiagFunctionality.Diagnosis;
            this.IsWifiEnabled();
        }

        private void ApplianceDataUpdate()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.ApplianceDataUpdate)))
            {
                return;
            }

            this._functionality = DiagFunctionality.ApplianceDataUpdate;
            this.IsWifiEnabled();
        }

        /// <summary>
        /// When Wi-Fi is off and the mock service library is not in use, this shows a network
        /// warning and returns false. Otherwise it shows the attention confirmation, whose confirm
        /// action is GoNext, and returns true. The callers in this class do not use the returned
        /// value, so on false the flow simply stops at the warning.
        /// </summary>
        private bool IsWifiEnabled()
        {
            // With Settings.UseMockServiceLib on, the Wi-Fi state is not queried at all, so the
            // confirmation always appears.
            if (!Settings.UseMockServiceLib && !AppFactory.Resolve<NetworkServiceBase>().IsWifiConnection())
            {
                AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.Network, LocalizationResource.TurnOnWifi, null, true);
                return false;
            }

            AppFactory.Resolve<IPopupService>().ShowConfirmationAlertWithWarning(LocalizationResource.AttentionText, LocalizationResource.GeneralDiagnosisMessage, this.GoNext, null, false);
            return true;
        }

        /// <summary>
        /// Runs after the user confirms. It is async void, so this try/catch is the only handling
        /// for its errors: failures are logged and shown in an error popup carrying the exception
        /// message.
        /// </summary>
        private async void GoNext()
        {
            try
            {
                // Applied before the switch because SetMocker may replace AppState.AppIdent and
                // ModelImportId before the connection page is shown.
                await this.ApplyMock();
                switch (this._functionality)
                {
                    // Each known functionality opens the same device connection page, and only the
                    // DiagFunctionality passed along differs; for example, a tap on FirmwareUpdate
                    // passes FirmwareFileUpdate through unchanged.
                    case DiagFunctionality.Diagnosis:
                        await this.ShowPage(PageName.DiagDeviceConnectionPage, DiagFunctionality.Diagnosis);
                        break;
                    case DiagFunctionality.FirmwareFileUpdate:
                        await this.ShowPage(PageName.DiagDeviceConnectionPage, DiagFunctionality.FirmwareFileUpdate);
                        break;
                    case DiagFunctionality.SettingFileUpdate:
                        await this.ShowPage(PageName.DiagDeviceConnectionPage, DiagFunctionality.SettingFileUpdate);
                        break;
                    case DiagFunctionality.ApplianceDataUpdate:
                        await this.ShowPage(PageName.DiagDeviceConnectionPage, DiagFunctionality.ApplianceDataUpdate);
                        break;
                    default:
                        // Any value not listed above is logged, and no page opens.
                        AppFactory.Resolve<ILoggerService>().LogInfo("Invalid DeviceConnectionFunctionality Received : " + this._functionality);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("DiagHomePageViewModel::GoNext(), On diag button click in diag home page.", ex);
                await AppFactory.Resolve<IPopupService>().ShowError("Error", ex.Message, null);
            }
        }

        private void FirmwareUpdate()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.FirmwareUpdate)))
            {
                return;
            }

            this._functionality = DiagFunctionality.FirmwareFileUpdate;
            this.IsWifiEnabled();
        }

        /// <summary>
        /// Opens the advanced features page directly, with no Wi-Fi check, confirmation or mock
        /// handling, and passes Diagnosis as the functionality without changing _functionality.
        /// </summary>
        private async System.Threading.Tasks.Task AdvancedFeatures()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.AdvancedFeatures)))
            {
                return;
            }

            await this.ShowPage(PageName.AdvancedFeaturesPage, DiagFunctionality.Diagnosis);
        }

        private void SettingUpdate()
        {
            if (!EventDebouncer.ShouldBounce(nameof(this.SettingUpdate)))
            {
                return;
            }

            // Copies the setting file's new part number to the clipboard before the Wi-Fi check,
            // so the copy happens even when the flow stops at the network warning. The value is
            // whatever FunctionalityEnable(true) last stored in AppIdent.
            AppFactory.Resolve<IClipboardService>().CopyToClipboard(AppState.AppIdent.SettingFileNewPartNumber);
            this._functionality = DiagFunctionality.SettingFileUpdate;
            this.IsWifiEnabled();
        }

        /// <summary>
        /// Loads records for the current ModelImportId and updates the shared AppIdent fields and
        /// the button state. With isDiaghome true it handles the test script and setting records;
        /// with false it handles only the firmware record. In every case only the first returned
        /// record is used. Because the method is async void, callers cannot await it, and the
        /// properties change whenever the database calls complete.
        /// </summary>
        public async void FunctionalityEnable(bool isDiaghome)
        {
            if (isDiaghome)
            {
                var sequenceInformationWalletModels = await AppFactory.GetDb().GetTestScriptFileModel(ModelImportId);
                // A null result leaves DiagnosisVisiblity as it was; only a non-null empty list
                // hides the button.
                if (sequenceInformationWalletModels != null)
                {
                    if (sequenceInformationWalletModels.Count > 0)
                    {
                        this.DiagnosisVisiblity = true;
                        AppState.AppIdent.JsonFilePath = sequenceInformationWalletModels[0].LocalPath;
                        AppState.AppIdent.JsonFileName = sequenceInformationWalletModels[0].FileName;
                    }
                    else
                    {
                        this.DiagnosisVisiblity = false;
                    }
                }

                // Unlike the test script case, a null setting result also hides the setting button
                // and resets its label.
                var sequenceSetting = await AppFactory.GetDb().GetSettingByModel(ModelImportId);
                if (sequenceSetting != null)
                {
                    if (sequenceSetting.Count > 0)
                    {
                        AppState.AppIdent.SettingFilePath = sequenceSetting[0].LocalPath;
                        AppState.AppIdent.SettingFileNewPartNumber = sequenceSetting[0].PartNumber;
                        AppState.AppIdent.SettingFileNodeAddress = sequenceSetting[0].NodeAddress;
                        AppState.AppIdent.SettingFileReleaseDate = sequenceSetting[0].ReleaseDate;
                        this.SettingVisiblity = true;
                        // The label puts the part number on a second line: a title T and part
                        // number P give T, a newline, then P. A blank or whitespace part number
                        // leaves only the title.
                        if (!string.IsNullOrWhiteSpace(AppState.AppIdent.SettingFileNewPartNumber))
                        {
                            this.SettingUpdateButton = LocalizationResource.SettingUpdateTitle
                            + Environment.NewLine + AppState.AppIdent.SettingFileNewPartNumber;
                        }
                        else
                        {
                            this.SettingUpdateButton = LocalizationResource.SettingUpdateTitle;
                        }
                    }
                    else
                    {
                        this.SettingVisiblity = false;
                        this.SettingUpdateButton = LocalizationResource.SettingUpdateTitle;
                    }
                }
                else
                {
                    this.SettingVisiblity = false;
                    this.SettingUpdateButton = LocalizationResource.SettingUpdateTitle;
                }
            }
            else
            {
                // Firmware records follow the same pattern as settings. A null or empty result
                // hides the firmware button and resets its label; otherwise the first record fills
                // the firmware fields of AppIdent.
                var sequenceInformationWalletModels = await AppFactory.GetDb().GetFlashByModel(ModelImportId);
                if (sequenceInformationWalletModels != null)
                {
                    if (sequenceInformationWalletModels.Count > 0)
                    {
                        AppState.AppIdent.FirmwareFilePath = sequenceInformationWalletModels[0].LocalPath;
                        AppState.AppIdent.FirmwareFileNewPartNumber = sequenceInformationWalletModels[0].PartNumber;
                        AppState.AppIdent.FirmwareFileNodeAddress = sequenceInformationWalletModels[0].NodeAddress;
                        AppState.AppIdent.FirmwareFileReleaseDate = sequenceInformationWalletModels[0].ReleaseDate;
                        this.FirmwareUpdateVisiblity = true;
                        if (!string.IsNullOrWhiteSpace(AppState.AppIdent.FirmwareFileNewPartNumber))
                        {
                            this.FirmwareUpdateButton = LocalizationResource.FirmwareUpdateTitle
                            + Environment.NewLine + AppState.AppIdent.FirmwareFileNewPartNumber;
                        }
                        else
                        {
                            this.FirmwareUpdateButton = LocalizationResource.FirmwareUpdateTitle;
                        }
                    }
                    else
                    {
                        this.FirmwareUpdateVisiblity = false;
                        this.FirmwareUpdateButton = LocalizationResource.FirmwareUpdateTitle;
                    }
                }
                else
                {
                    this.FirmwareUpdateVisiblity = false;
                    this.FirmwareUpdateButton = LocalizationResource.FirmwareUpdateTitle;
                }
            }
        }

        public string DiagnosticTitle => LocalizationResource.DiagnosticsTitle;

        public string ProductInfoHeader => LocalizationResource.ProductInfoHeaderText;

        /// <summary>
        /// Button captions are stored through the base class GetValue/SetValue under the property
        /// name, and FunctionalityEnable sets them after its database reads.
        /// </summary>
        public string FirmwareUpdateButton
        {
            get
            {
                return this.GetValue<string>(nameof(this.FirmwareUpdateButton));
            }

            set
            {
                this.SetValue(value, nameof(this.FirmwareUpdateButton));
            }
        }

        public string AdvancedFeature => LocalizationResource.AdvancedFeaturesText;

        public string SettingUpdateButton
        {
            get
            {
                return this.GetValue<string>(nameof(this.SettingUpdateButton));
            }

            set
            {
                this.SetValue(value, nameof(this.SettingUpdateButton));
            }
        }

        public string DiagnosticButton => LocalizationResource.DiagnosticButtonText;

        public string ReportButton => LocalizationResource.ReportButtonText;

        /// <summary>
        /// Visibility flags for the action buttons. DiagnosisVisiblity, SettingVisiblity and
        /// FirmwareUpdateVisiblity change in FunctionalityEnable, while
        /// ApplianceDataUpdateVisiblity is set only in the constructor.
        /// </summary>
        public bool DiagnosisVisiblity
        {
            get
            {
                return this.GetValue<bool>(nameof(this.DiagnosisVisiblity));
            }

            set
            {
                this.SetValue(value, nameof(this.DiagnosisVisiblity));
            }
        }

        public bool SettingVisiblity
        {
            get
            {
                return this.GetValue<bool>(nameof(this.SettingVisiblity));
            }

            set
            {
                this.SetValue(value, nameof(this.SettingVisiblity));
            }
        }

        public bool FirmwareUpdateVisiblity
        {
            get
            {
                return this.GetValue<bool>(nameof(this.FirmwareUpdateVisiblity));
            }

            set
            {
                this.SetValue(value, nameof(this.FirmwareUpdateVisiblity));
            }
        }

        public bool ApplianceDataUpdateVisiblity
        {
            get
            {
                return this.GetValue<bool>(nameof(this.ApplianceDataUpdateVisiblity));
            }

            set
            {
                this.SetValue(value, nameof(this.ApplianceDataUpdateVisiblity));
            }
        }

        public string ApplianceDataUpdateTitle => LocalizationResource.ApplianceDataUpdate;

        /// <summary>
        /// Test hooks run from GoNext. With UseMockScriptParser on, SetMocker inserts demo login
        /// and model import rows; with SimulateDeviceDisconnect on, the service box handler is told
        /// to simulate a disconnect. The two settings are independent, and both may apply on the
        /// same call.
        /// </summary>
        private async System.Threading.Tasks.Task ApplyMock()
        {
            if (Settings.UseMockScriptParser)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo(nameof(DiagHomePageViewModel) + "::" + nameof(ApplyMock) + "(), Applying mock");
                await this.SetMocker();
            }

            if (Settings.SimulateDeviceDisconnect)
            {
                AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).SimulateDisConnect();
            }
        }

        /// <summary>
        /// Replaces AppIdent with a freshly constructed ApplianceIdentifier, which discards the
        /// file paths and part numbers that FunctionalityEnable stored, then inserts a demo login
        /// and a demo model import.
        /// </summary>
        private async System.Threading.Tasks.Task SetMocker()
        {
            AppState.AppIdent = new ApplianceIdentifier();
            AppState.AppLoginId = await AppFactory.GetDb().InsertLoginUserDetail(new AppLogin
            {
                AppLoginName = "demo",
                LastLoggedDate = DateTime.Now,
                TokenId = "demotoken",
                FailedAttempts = "failed",
                LastError = string.Empty,
                LastErrorDate = DateTime.Now,
                Remarks = "demo remarks"
            });
            // Must follow the login insert because the model import row takes the new AppLoginId.
            // Its returned id becomes ModelImportId, so later lookups by ModelImportId in this
            // class hit this demo row. ImportDate is set five minutes before the current time.
            ModelImportId = await AppFactory.GetDb().InsertModelImportDataAsync(new ModelImport
            {
                AppLoginId = AppState.AppLoginId,
                ModelNo = "demomodelnumber",
                TokenId = "demotoken",
                ImportDate = DateTime.Now.Subtract(TimeSpan.FromMinutes(5)),
                Version = "1",
                ImportStatus = true,
                StatusMessage = "Demo Status Message"
            });
        }
    }
}
