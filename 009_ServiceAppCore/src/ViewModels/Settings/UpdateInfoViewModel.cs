/*
 * Shows the URL of new-feature notes passed in on navigation and lets the user share it by email.
 * Prepare stores the URL, and ShareCommand formats a subject and body from resources and hands
 * them to the launcher service.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using System.Threading.Tasks;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class UpdateInfoViewModel : MvxNavigationViewModel<string>
    {
        private readonly ILauncherService launcherService;

        public IMvxAsyncCommand ShareCommand { get; }

        public string NewFeaturesUrl { get; private set; }

        public UpdateInfoViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            ILauncherService launcherService) : base(logFactory, navigationService)
        {
            this.launcherService = launcherService;
            this.ShareCommand = new MvxAsyncCommand(this.ShareByEmail);
        }

        public override void Prepare(string url)
        {
            this.NewFeaturesUrl = url;
            // NewFeaturesUrl uses a plain auto setter, so bindings get the change only through
            // this explicit notification.
            this.RaisePropertyChanged(nameof(this.NewFeaturesUrl));
        }

        private async Task ShareByEmail()
        {
            var subject = AppResources.label_subject_share_features;
            // The URL fills the format placeholder of the body template, and the subject is used
            // as is.
            var message = string.Format(AppResources.txt_body_share_features, this.NewFeaturesUrl);

            await this.launcherService.SendEmail(subject, message);
        }
    }
}
