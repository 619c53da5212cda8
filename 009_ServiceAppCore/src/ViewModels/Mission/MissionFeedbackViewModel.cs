/*
 * Collects a good or bad rating and optional text for one mission and submits them. The mission
 * arrives through Prepare. The embedded FeedbackViewModel is given SendFeedback as its submit
 * callback, so submission is triggered from that component. SendFeedback refuses to continue until
 * a rating is chosen, then sends a MissionFeedback through the exception handler. The screen
 * closes only when the handler returns true.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;
using System.Threading.Tasks;

namespace ServiceApp.Core.ViewModels.Mission
{
    public class MissionFeedbackViewModel : MvvmCross.ViewModels.MvxNavigationViewModel<Models.Mission>
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs userDialogs;
        private readonly IMissionService missionService;
        private Models.Mission mission;
        public FeedbackViewModel FeedbackViewModel { get; }

        public MissionFeedbackViewModel(ILoggerFactory loggerFactory,
                                        IMvxNavigationService navigationService,
                                        IExceptionHandler exceptionHandler,
                                        IUserDialogs userDialogs,
                                        IMissionService missionService)
            : base(loggerFactory, navigationService)
        {
            this.missionService = missionService;
            this.exceptionHandler = exceptionHandler;
            this.userDialogs = userDialogs;
            this.exceptionHandler = exceptionHandler;
            FeedbackViewModel = new FeedbackViewModel(SendFeedback);
        }

        public override void Prepare(Models.Mission missionParam)
        {
            mission = missionParam;
        }

        private async Task SendFeedback()
        {
            // IsPositive is nullable, and null means no rating was picked. In that case an alert
            // appears and the method returns before the loading dialog is shown.
            if (FeedbackViewModel.IsPositive == null)
            {
                await userDialogs.AlertAsync(AppResources.alert_fill_out_all_required_fields, AppResources.alert_insufficient_input, AppResources.alert_option_ok);
                return;
            }

            userDialogs.ShowLoading(AppResources.alert_loading_title);
            var feedback = new MissionFeedback
            {
                Mission = mission,
                MissionRating = FeedbackViewModel.IsPositive.Value ? MissionRating.Good : MissionRating.Bad,
                UserFeedback = FeedbackViewModel.UserFeedback
            };

            // The loading dialog is hidden whatever the result. When the result is false, the
            // screen stays open with the user's input intact.
            var result = await exceptionHandler.HandleFunction(() => missionService.SendFeedback(feedback));

            userDialogs.HideLoading();
            if (result)
            {
                await NavigationService.Close(this);
            }
        }
    }
}
