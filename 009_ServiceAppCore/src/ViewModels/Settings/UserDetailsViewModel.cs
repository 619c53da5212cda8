/*
 * Shows the signed-in user's details and offers account deletion by email request. Initialize
 * loads the user synchronously before the base initialization runs. DeleteAccount writes an email
 * to the support address, then logs out and returns to the login page.
 */
namespace ServiceApp.Core.ViewModels.Settings
{
    using MvvmCross;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using ServiceApp.Core.Interfaces;
    using ServiceApp.Core.Models;
    using ServiceApp.Core.Resources;
    using System.Threading.Tasks;

    public class UserDetailsViewModel : MvxViewModel
    {
        private readonly IUserService userService;
        private readonly IMvxNavigationService navigationService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILauncherService launcherService;

        private User currentUser;

        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public IMvxCommand DeleteAccountCommand =>
            new MvxAsyncCommand(this.DeleteAccount);

        public User CurrentUser
        {
            get => this.currentUser;
            set => this.SetProperty(ref this.currentUser, value);
        }

        public UserDetailsViewModel(
            IUserService userService,
            IMvxNavigationService navigationService,
            IAuthenticationService authenticationService,
            ILauncherService launcherService)
        {
            this.userService = userService;
            this.navigationService = navigationService;
            this.authenticationService = authenticationService;
            this.launcherService = launcherService;
        }

        public override Task Initialize()
        {
            this.InitializeCurrentUser();
            return base.Initialize();
        }

        private void InitializeCurrentUser()
        {
            this.CurrentUser = this.userService.GetUserDetails();
        }

        /// <summary>
        /// The steps run in sequence. Logout and navigation happen only after the SendEmail task
        /// completes, and they are skipped if it throws. The user name fills both the subject and
        /// body templates.
        /// </summary>
        private async Task DeleteAccount()
        {
            var userName = this.userService.GetUserName();

            await this.launcherService.SendEmail(
                string.Format(AppResources.label_subject_delete_account, userName),
                string.Format(AppResources.txt_body_delete_account, userName),
                AppSpecifics.support_email_address);

            await this.authenticationService.Logout();
            await this.navigationService.Navigate<LoginViewModel>();
        }
    }
}
