/*
 * Loads the service reports for a machine or a mission and shows them filtered by assignment type.
 * It keeps the last fetched list apart from the filtered, bound list, and sets a status message
 * when nothing is shown. Refresh fetches the reports through the exception handler and then
 * reapplies the current filter. Changing the filter reapplies it to the already fetched list
 * without a new fetch. Opening a report downloads its file and hands it to the attachment opener.
 * Opening a report's mission navigates away and turns off the automatic reload for when the view
 * appears again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Mission;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using MvvmCross.Commands;
using System.IO;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace ServiceApp.Core.ViewModels.ServiceReports
{
    public class ServiceReportsViewModel : MvxNavigationViewModel<ServiceReportsParameter>
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IDocumentService documentService;
        private readonly IOpenAttachmentService openAttachmentService;
        private readonly IUserDialogs userDialogs;
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Holds the handler's result for the last refresh; FilterDocuments uses it to decide
        /// whether an empty list shows the "no reports" text.
        /// </summary>
        private bool didRefresh;
        /// <summary>
        /// Starts true so the first appearance loads reports. OpenMission sets it to false so
        /// returning from a mission does not reload. Only Refresh, reached through the refresh
        /// command, sets it back to true.
        /// </summary>
        private bool shouldRefresh = true;

        public ServiceReportsParameter ViewModelParameter;

        /// <summary>
        /// reports is the last fetched, unfiltered list; filteredReports is what the view binds to.
        /// </summary>
        private IList<ServiceReport> reports = new List<ServiceReport>();
        private IList<ServiceReport> filteredReports = new List<ServiceReport>();

        public IList<ServiceReport> FilteredReports
        {
            get => filteredReports;
            set => SetProperty(ref filteredReports, value);
        }

        private IList<AssignmentTypeFilter> assignmentTypes = new List<AssignmentTypeFilter>(); 
        public IList<AssignmentTypeFilter> AssignmentTypes 
        {
            get => assignmentTypes;
            set => SetProperty(ref assignmentTypes, value);
        }

        private string statusMessage;
        public string StatusMessage 
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        private AssignmentTypeFilter selectedAssignmentTypeFilter;
        public AssignmentTypeFilter SelectedAssignmentTypeFilter 
        { 
            get => selectedAssignmentTypeFilter;
            // The callback runs only when the value actually changes. It refilters and raises
            // IsFilterActive, because that property is computed from this one.
            set => SetProperty(ref selectedAssignmentTypeFilter, value, 
                () => {
                    FilterDocuments();
                    RaisePropertyChanged(nameof(IsFilterActive));
                }
            );
        }

        public IMvxCommand OpenAssignmentTypeFilterCommand 
        {
            // Each read of this property builds a new command instance.
            get => new MvxCommand(
                OpenAssignmentTypeFilter
            );
        }

        private bool isAssignmentTypeFilterOpen;
        public bool IsAssignmentTypeFilterOpen 
        {
            get => isAssignmentTypeFilterOpen;
            set => SetProperty(ref isAssignmentTypeFilterOpen, value);
        }

        /// <summary>
        /// Undefined stands for "all types", so the filter counts as active for any other choice.
        /// </summary>
        public bool IsFilterActive => SelectedAssignmentTypeFilter != AssignmentTypeFilter.Undefined;

        public ServiceReportsViewModel(
            ILoggerFactory logFactory, 
            IMvxNavigationService navigationService,
            IDocumentService documentService,
            IOpenAttachmentService openAttachmentService,
            IUserDialogs userDialogs,
            IExceptionHandler exceptionHandler,
            IAnalyticsService analyticsService)
            : base(logFactory, navigationService)
        {
            this.exceptionHandler = exceptionHandler;
            this.documentService = documentService;
            this.openAttachmentService = openAttachmentService;
            this.userDialogs = userDialogs;
            this.analyticsService = analyticsService;
        }

        private IMvxAsyncCommand<ServiceReport> openReportCommand;
        public IMvxAsyncCommand<ServiceReport> OpenReportCommand => openReportCommand ?? (openReportCommand = new MvxAsyncCommand<ServiceReport>(OpenReport));

        private IMvxAsyncCommand<ServiceReport> openMissionCommand;
        public IMvxAsyncCommand<ServiceReport> OpenMissionCommand => openMissionCommand ?? (openMissionCommand = new MvxAsyncCommand<ServiceReport>(OpenMission));

        private IMvxAsyncCommand refreshReportsCommand;
        public IMvxAsyncCommand RefreshReportsCommand => refreshReportsCommand ?? (refreshReportsCommand = new MvxAsyncCommand(Refresh));

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public override void Prepare(ServiceReportsParameter parameter)
        {
            ViewModelParameter = parameter;
            // The filter list must exist before the view appears and ViewAppeared triggers the
            // first Refresh.
            InitializeTypeFilter();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (shouldRefresh)
            {
                // The refresh is started without awaiting it, so ViewAppeared returns before the
                // reports arrive.
                Refresh().ConfigureAwait(false);
            }
        }

        private void InitializeTypeFilter() 
        {
            AssignmentTypes = new AssignmentTypeFilter[]
            {
                AssignmentTypeFilter.Undefined,
                AssignmentTypeFilter.RW,
                AssignmentTypeFilter.WA,
                AssignmentTypeFilter.RP,
            };

            // Setting the backing field skips the SetProperty callback, so no filtering runs
            // before any reports are loaded. Undefined is first, so the view starts unfiltered.
            selectedAssignmentTypeFilter = AssignmentTypes.First();
        }

        /// <summary>
        /// The machine number wins when both numbers are set. A null parameter, or both numbers
        /// empty, gives an empty result without calling the service.
        /// </summary>
        private Task<IEnumerable<ServiceReport>> ReportsForParameter()
        {
            if (ViewModelParameter is not null)
            {
                if (!string.IsNullOrEmpty(ViewModelParameter.MachineNumber))
                {
                    return documentService.GetDocumentsForMachine(ViewModelParameter.MachineNumber);
                }
                if (!string.IsNullOrEmpty(ViewModelParameter.MissionNumber))
                {
                    return documentService.GetDocumentsForMission(ViewModelParameter.MissionNumber);
                }
            }
            return Task.FromResult(Enumerable.Empty<ServiceReport>());
        }

        private async Task RefreshReports()
        {
            // If the fetch throws, this assignment never happens and the previous list stays in
            // place.
            reports = (await ReportsForParameter()).ToList();
        }

        private async Task Refresh()
        {
            IsRefreshing = true;

            shouldRefresh = true;

            // The result is stored so FilterDocuments can tell whether an empty list means "none
            // exist" or "loading failed".
            didRefresh = await exceptionHandler.HandleFunction(RefreshReports);

            FilterDocuments();

            IsRefreshing = false;
        }

        private void FilterDocuments()
        {
            // This local shadows the field and starts as the full fetched list.
            IList<ServiceReport> filteredReports = reports;

            if (SelectedAssignmentTypeFilter != AssignmentTypeFilter.Undefined) 
            {
                filteredReports = filteredReports
                    .Where(r => r.Mission?.Type == SelectedAssignmentTypeFilter.ToString())
                    .ToList();
            }            

            FilteredReports = filteredReports;

            var foundSomeReports = FilteredReports.Any();

            // Any reports found clears the message to null. No reports after a successful refresh
            // shows the "no reports" text. No reports after a failed refresh leaves the message as
            // it was.
            if (foundSomeReports || didRefresh)
            {
                //There is a problem: Sometimes it doesn't clear the recycler view so while loading it still shows
                //messages and we need to set it to null to work around it.
                //We are not sure why setting it to string.empty was not enough, so we cannot fix the issue at the
                //root and will probabaly need to properly fix it with a third-party component in the future.
                StatusMessage = foundSomeReports ? null : AppResources.txt_no_service_reports_available;
            }
        }

        private void OpenAssignmentTypeFilter() 
        {
            IsAssignmentTypeFilterOpen = true;
        }

        private async Task OpenReport(ServiceReport report)
        {
            analyticsService.LogEvent(AnalyticsConstants.Events.ServiceReport.Open);

            // The loading indicator is hidden before the result is checked, so it never stays up
            // behind the error alert.
            userDialogs.ShowLoading(AppResources.alert_loading_title);

            string filePath = string.Empty;
            // filePath is set inside the lambda. If the download throws, it stays empty,
            // File.Exists("") is false, and the alert below is shown.
            bool success = await exceptionHandler.HandleFunction(async () => filePath = await documentService.DownloadDocument(report.Id, report.FileName));

            userDialogs.HideLoading();

            if (!success || !File.Exists(filePath))
            {
                await userDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
                return;
            }

            try
            {
                await openAttachmentService.Open(filePath);
            }
            catch
            {
                // Any exception from the opener shows the same alert as a failed download.
                await userDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
            }
        }

        private Task OpenMission(ServiceReport report)
        {
            // Reports without a mission are ignored.
            if (!report.HasMission)
            {
                return Task.CompletedTask;
            }

            // Prevents the reload on return from the mission page; the list keeps its current
            // contents until the next manual refresh.
            shouldRefresh = false;

            var missionParameter = new MissionCallParameter(report.Mission.SisMissionId);
            return NavigationService.Navigate<MissionCallViewModel, MissionCallParameter>(missionParameter);
        }
    }
}
