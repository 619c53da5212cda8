/*
 * Shows appointments grouped by month on a calendar tab, filtered by assignment type. Prepare sets
 * up the filter choices and the default filter, and ViewAppeared starts a refresh. Refresh reloads
 * the repository, then FilterAppointments rebuilds FilteredAppointments and the status message
 * from the repository's last-month items. Changing SelectedAssignmentTypeFilter runs the filtering
 * again without reloading. SelectAppointment clears the shouldRefresh flag and Refresh sets it
 * again, so the list is not reloaded when the view reappears after opening an appointment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Mission;
using ServiceApp.Core.ViewModels.Settings;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    public class CalendarViewModel : MvxNavigationViewModel, ITabbedPage
    {
        private readonly IAppointmentRepository repository;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IAnalyticsService analyticsService;
        private IList<AssignmentTypeFilter> assignmentTypes;
        private string statusMessage;
        private bool isSelected;
        private bool isAssignmentTypeFilterOpen;
        private IMvxAsyncCommand<Appointment> selectAppointmentCommand;
        private IList<CalendarMonth> filteredAppointments;
        private bool isRefreshing;
        private bool shouldRefresh = true;
        private AssignmentTypeFilter selectedAssignmentTypeFilter;

        public IList<AssignmentTypeFilter> AssignmentTypes
        {
            get => assignmentTypes;
            set => SetProperty(ref assignmentTypes, value);
        }

        public string StatusMessage
        {
            get => statusMessage;
            set => SetProperty(ref statusMessage, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // CurrentIcon is computed from isSelected, so its change is raised only when the
                // selection really changes.
                if (SetProperty(ref isSelected, value))
                {
                    RaisePropertyChanged(nameof(CurrentIcon));
                }
            }
        }

        public IMvxCommand OpenAssignmentTypeFilterCommand => new MvxCommand(OpenAssignmentTypeFilter);

        public bool IsAssignmentTypeFilterOpen
        {
            get => isAssignmentTypeFilterOpen;
            set => SetProperty(ref isAssignmentTypeFilterOpen, value);
        }

        public string CurrentIcon => isSelected ? "TabCalendarSelected" : "TabCalendar";

        public IMvxAsyncCommand OpenSettingsCommand => new MvxAsyncCommand(OpenSettingsPage);

        public CalendarViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, IAppointmentRepository appointmentRepository, IExceptionHandler exceptionHandler, IAnalyticsService analyticsService)
        : base(logFactory, navigationService)
        {
            repository = appointmentRepository;
            this.exceptionHandler = exceptionHandler;
            this.analyticsService = analyticsService;
        }

        /// <summary>
        /// This command is created once and cached, unlike the other commands, which are built anew
        /// on each read.
        /// </summary>
        public IMvxAsyncCommand<Appointment> SelectAppointmentCommand => selectAppointmentCommand ?? (selectAppointmentCommand = new MvxAsyncCommand<Appointment>(SelectAppointment));

        public IMvxAsyncCommand RefreshAppointmentsCommand => new MvxAsyncCommand(Refresh);

        public IList<CalendarMonth> FilteredAppointments
        {
            get => filteredAppointments;
            set => SetProperty(ref filteredAppointments, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public AssignmentTypeFilter SelectedAssignmentTypeFilter
        {
            get => selectedAssignmentTypeFilter;
            set
            {
                // MvvmCross calls FilterAppointments only after the value has actually changed.
                // The active-filter flag is raised next because it is derived from this property.
                if (SetProperty(ref selectedAssignmentTypeFilter, value, FilterAppointments))
                {
                    RaisePropertyChanged(nameof(IsAssignmentFilterActive));
                }
            }
        }

        public bool IsAssignmentFilterActive => SelectedAssignmentTypeFilter != AssignmentTypeFilter.Undefined;

        public void LogPageTransition()
        {
            analyticsService.LogScreen(this);
        }

        public override void Prepare()
        {
            base.Prepare();
            InitializeTypeFilter();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (shouldRefresh)
            {
                // Refresh is started without being awaited, so ViewAppeared returns before loading
                // finishes.
                Refresh().ConfigureAwait(false);
            }
        }

        private void OpenAssignmentTypeFilter()
        {
            IsAssignmentTypeFilterOpen = true;
        }

        private void InitializeTypeFilter()
        {
            AssignmentTypes = new[] { AssignmentTypeFilter.Undefined, AssignmentTypeFilter.RW, AssignmentTypeFilter.WA, AssignmentTypeFilter.RP };
            // Writes the field directly, so setting the default Undefined filter neither notifies
            // bindings nor triggers filtering.
            selectedAssignmentTypeFilter = AssignmentTypes.First();
        }

        private Task OpenSettingsPage()
        {
            return NavigationService.Navigate<SettingsViewModel>();
        }

        private async Task RefreshAppointments()
        {
            await repository.Refresh();
        }

        private void FilterAppointments()
        {
            var appointments = repository.GetItemsForLastMonth();
            
            // When the repository returns nothing, the current list and status message stay as
            // they were.
            if (appointments == null)
            {
                return;
            }

            if (SelectedAssignmentTypeFilter != AssignmentTypeFilter.Undefined)
            {
                // Keeps only months with at least one appointment whose Type string equals the
                // filter's enum name. Each kept month is rebuilt with just those appointments,
                // newest first, and the months are ordered newest first. With filter RW, a month
                // with one RW and two WA items becomes a month with one RW item, and a month with
                // only WA items is dropped.
                appointments = appointments.Where(g => g.Any(a => a.Type == SelectedAssignmentTypeFilter.ToString()))
                    .Select(g => new CalendarMonth(g.DateTime,
                        g.Where(a => a.Type == SelectedAssignmentTypeFilter.ToString()).OrderByDescending(a => a.Start)))
                    .OrderByDescending(g => g.DateTime).ToList();
            }

            FilteredAppointments = appointments;
            // A null message means appointments are shown. The no-appointments text appears only
            // when the result is empty.
            StatusMessage = FilteredAppointments.Any() ? null : AppResources.txt_no_appointments_available;
        }

        public async Task Refresh()
        {
            // Does nothing while the tab is not selected, so a calendar tab that is not showing
            // does not load.
            if (!IsSelected)
            {
                return;
            }

            IsRefreshing = true;
            // Turns reloading on appearance back on after SelectAppointment turned it off.
            shouldRefresh = true;

            await exceptionHandler.HandleFunction(RefreshAppointments);

            // Filtering runs after the handled reload and works on whatever the repository holds
            // at that point.
            FilterAppointments();

            IsRefreshing = false;
        }

        private Task SelectAppointment(Appointment appointment)
        {
            // Keeps ViewAppeared from reloading when the user comes back from the mission page.
            shouldRefresh = false;

            var parameters = new MissionCallParameter(appointment.MissionNumber, null);
            return NavigationService.Navigate<MissionCallViewModel, MissionCallParameter>(parameters);
        }
    }
}
