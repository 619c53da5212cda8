/*
 * Edits three on/off user settings kept by the user settings service under string keys. Prepare
 * reads each stored value into its bound property, and StoreSettingsCommand writes all three back
 * and shows a "changes saved" toast.
 */
namespace ServiceApp.Core.ViewModels.Settings
{
    using Acr.UserDialogs;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using ServiceApp.Core.Interfaces;
    using ServiceApp.Core.Resources;

    public class UserSettingsViewModel : MvxViewModel
    {
        private readonly IUserSettingsService userSettingsService;
        private readonly IUserDialogs userDialogs;
        private bool machineFilterIsDisabled;
        private bool alwaysUploadingMedia;
        private bool ignoreUpdateInfo;

        public bool MachineFilterIsDisabled
        {
            get => this.machineFilterIsDisabled;
            set => this.SetProperty(ref this.machineFilterIsDisabled, value);
        }

        public bool AlwaysUploadingMedia
        {
            get => this.alwaysUploadingMedia;
            set => this.SetProperty(ref this.alwaysUploadingMedia, value);
        }

        public bool IgnoreUpdateInfo
        {
            get => this.ignoreUpdateInfo;
            set => this.SetProperty(ref this.ignoreUpdateInfo, value);
        }

        /// <summary>
        /// A new command instance is returned on each read.
        /// </summary>
        public IMvxCommand StoreSettingsCommand =>
            new MvxCommand(this.StoreSettings);

        public UserSettingsViewModel(IUserSettingsService userSettingsService, IUserDialogs userDialogs)
        {
            this.userSettingsService = userSettingsService;
            this.userDialogs = userDialogs;
        }

        public override void Prepare()
        {
            base.Prepare();
            // These keys must match the ones in StoreSettings. The AlwaysUploadingMedia property
            // is stored under the key AlwaysUploadMedia.
            this.AlwaysUploadingMedia = this.userSettingsService.Get<bool>("AlwaysUploadMedia");
            this.MachineFilterIsDisabled = this.userSettingsService.Get<bool>("MachineFilterIsDisabled");
            this.IgnoreUpdateInfo = this.userSettingsService.Get<bool>("IgnoreUpdateInfo");
        }

        /// <summary>
        /// All three values are written every time, changed or not, and the toast follows the last
        /// write.
        /// </summary>
        private void StoreSettings()
        {
            this.userSettingsService.Store("AlwaysUploadMedia", this.AlwaysUploadingMedia);
            this.userSettingsService.Store("MachineFilterIsDisabled", this.MachineFilterIsDisabled);
            this.userSettingsService.Store("IgnoreUpdateInfo", this.IgnoreUpdateInfo);
            this.userDialogs.Toast(AppResources.alert_changes_saved);
        }
    }
}
