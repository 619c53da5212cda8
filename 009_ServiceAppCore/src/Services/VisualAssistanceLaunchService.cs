/*
 * Starts a visual assistance session for a service call by opening the URL held in the description
 * of its visual assistance action log entry in an external browser. If the call lacks that entry,
 * StartVisualAssistance refreshes the service call repository and looks the call up again by id,
 * returning quietly if the entry is still missing. ShowNotification finds a stored call by id,
 * asks the user to join or dismiss, and on confirmation runs StartVisualAssistance while a loading
 * indicator is shown.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using Xamarin.Essentials;

namespace ServiceApp.Core.Services
{
    public class VisualAssistanceLaunchService : IVisualAssistanceLaunchService
    {
        private readonly ILauncherService launcherService;
        private readonly IServiceCallRepository serviceCallRepo;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs dialogService;
        private readonly IAnalyticsService analyticsService;

        public VisualAssistanceLaunchService(
            ILauncherService launcherService,
            IServiceCallRepository serviceCallRepo,
            IExceptionHandler exceptionHandler,
            IUserDialogs dialogService,
            IAnalyticsService analyticsService)
        {
            this.launcherService = launcherService;
            this.serviceCallRepo = serviceCallRepo;
            this.exceptionHandler = exceptionHandler;
            this.dialogService = dialogService;
            this.analyticsService = analyticsService;
        }

        public async Task StartVisualAssistance(ServiceCall call)
        {
            var actionLogEntry = call.VisualAssistanceActionLogEntry;

            if (actionLogEntry == null)
            {
                // The lambda reassigns both call and actionLogEntry; the check after it decides
                // whether the refresh produced an entry.
                await exceptionHandler.HandleFunction(async () =>
                {
                    await serviceCallRepo.Refresh();
                    var calls = serviceCallRepo.GetStored();
                    // Matched by CallId; call becomes null when that id is not among the stored
                    // calls after the refresh.
                    call = calls.FirstOrDefault(c => c.CallId == call.CallId);
                    actionLogEntry = call?.VisualAssistanceActionLogEntry;
                });

                if (actionLogEntry == null)
                {
                    return;
                }
            }

            // Only an absolute URI is accepted; a relative or malformed description such as
            // "example/path" shows an error alert containing the raw text, and no analytics event
            // is logged.
            if (!System.Uri.TryCreate(actionLogEntry.Description, System.UriKind.Absolute, out var uri))
            {
                await dialogService.AlertAsync(string.Format(AppResources.alert_error_invalid_url, actionLogEntry.Description), AppResources.alert_error_title, AppResources.alert_option_ok);
                return;
            }

            // Logged before the browser is opened, so the event is recorded whatever OpenUri then
            // does.
            analyticsService.LogEvent(AnalyticsConstants.Events.VisualAssistance.Started);
            await launcherService.OpenUri(uri, BrowserLaunchMode.External);
        }

        public async Task ShowNotification(string callId)
        {
            // Searches only the locally stored calls without refreshing, so an unknown id returns
            // without showing a dialog.
            var call = serviceCallRepo.GetStored().FirstOrDefault(c => c.CallId == callId);
            if(call is null)
            {
                return;
            }

            var result = await dialogService.ConfirmAsync(string.Format(
                        AppResources.txt_push_notification_visual_assistance,
                    call.SisCaseId),
                AppResources.txt_action_visual_assistance,
                AppResources.label_join_notification,
                AppResources.label_dismiss_notification);

            if (result)
            {
                // The indicator stays up across the possible repository refresh and the launch
                // inside StartVisualAssistance.
                dialogService.ShowLoading(AppResources.alert_loading_title);
                await StartVisualAssistance(call);
                dialogService.HideLoading();
            }
        }
    }
}
