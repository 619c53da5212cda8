/*
 * Shows one service mission and lets the user open its service reports or leave feedback on it.
 * Prepare stores the navigation parameter and any mission it already carries. When the view
 * appears, RefreshMission fetches the mission by number, but only if no mission was passed in. The
 * display properties are all derived from Mission and fall back to "-" or an empty string while it
 * is null. Both navigation actions do nothing until a mission is present.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using System.Threading.Tasks;

namespace ServiceApp.Core.ViewModels.Mission
{
    public class MissionCallViewModel : MvxNavigationViewModel<MissionCallParameter>
    {
        private readonly IMissionService missionService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs userDialogs;
        private Models.Mission mission;
        public MissionCallParameter ViewModelParameter;

        /// <summary>
        /// Title is derived from Mission, so the setter raises Title's change notification only
        /// when SetProperty reports an actual change. The other derived properties are refreshed by
        /// RaiseAllPropertiesChanged after loading.
        /// </summary>
        public Models.Mission Mission { get => mission; set { if (SetProperty(ref mission, value)){ RaisePropertyChanged(nameof(Title)); } } }
        public bool DetailsVisible => Mission != null;
        public bool IsFeedbackDesired => Mission?.IsFeedbackDesired == true;
        /// <summary>
        /// With no mission this still yields the label followed by ": " and nothing after it.
        /// </summary>
        public string MissionState => AppResources.txt_mission_state + ": " + Mission?.StateText;
        public string MissionStartDate => Mission?.Scheduling?.StartText ?? "-";
        public string MissionTechnician => Mission?.Technician?.NameText ?? "-";
        public string Title => Mission == null ? string.Empty : AppResources.txt_action_case_mission + " " + Mission?.SisMissionId;

        /// <summary>
        /// A new command instance is created each time this property is read.
        /// </summary>
        public IMvxCommand OpenServiceReportsCommand => new MvxCommand(OpenServiceReports);

        public IMvxCommand OpenFeedbackCommand => new MvxCommand(OpenFeedback);

        public MissionCallViewModel(ILoggerFactory loggerFactory, IMvxNavigationService navigationService, IMissionService missionService, IExceptionHandler exceptionHandler, IUserDialogs userDialogs) : base(loggerFactory, navigationService)
        {
            this.missionService = missionService;
            this.exceptionHandler = exceptionHandler;
            this.userDialogs = userDialogs;
        }

        public override void Prepare(MissionCallParameter parameter)
        {
            ViewModelParameter = parameter;
            this.Mission = parameter.Mission;
        }

        /// <summary>
        /// This is async void because the overridden method returns void, so the caller does not
        /// await the refresh.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            await RefreshMission();
        }

        public Task RefreshMission()
        {
            // Skips the service call when a mission came with the parameter or when no parameter
            // was prepared. Once a mission is loaded, later appearances do not fetch it again.
            if (Mission != null || ViewModelParameter == null)
            {
                return Task.CompletedTask;
            }

            return exceptionHandler.HandleFunction(async () =>
            {
                userDialogs.ShowLoading(AppResources.alert_loading_title);
                Mission = await missionService.GetById(ViewModelParameter.MissionNumber);
                // Raises change notifications for every property, so DetailsVisible, MissionState
                // and the other computed values update together.
                await RaiseAllPropertiesChanged();
                userDialogs.HideLoading();
            });
        }

        public void OpenFeedback()
        {
            // IsFeedbackDesired is false while the mission is null, so nothing navigates before a
            // mission exists.
            if(IsFeedbackDesired) NavigationService.Navigate<MissionFeedbackViewModel, Models.Mission>(mission);
        }

        public void OpenServiceReports()
        {
            if (mission == null) return;

            // Reports are looked up by SisMissionId, the same id that Title shows.
            var serviceReportsParameter = new ServiceReportsMissionParameter(mission.SisMissionId);
            NavigationService.Navigate<ServiceReports.ServiceReportsViewModel, ServiceReportsParameter>(serviceReportsParameter);
        }
    }
}
