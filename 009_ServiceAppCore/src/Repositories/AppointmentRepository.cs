using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    /// <summary>The user's mission appointments, as last fetched.</summary>
    public class AppointmentRepository : IAppointmentRepository
    {
        private readonly IAppointmentService appointmentService;
        private IList<Appointment> appointments = new List<Appointment>();

        public AppointmentRepository(IAppointmentService appointmentService)
        {
            this.appointmentService = appointmentService;
        }

        public IList<Appointment> GetItems() => appointments;

        public async Task Refresh()
        {
            appointments = (await appointmentService.FindItems()).ToList();
        }

        /// <summary>
        /// The appointments from the first day of last month on, by month, the latest month first
        /// and, within a month, the latest appointment first.
        /// </summary>
        public IList<CalendarMonth> GetItemsForLastMonth()
        {
            var today = DateTime.Today;
            var from = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
            return appointments.Where(a => a.Start >= from)
                .GroupBy(a => new DateTime(a.Start.Year, a.Start.Month, 1))
                .OrderByDescending(g => g.Key)
                .Select(g => new CalendarMonth(g.Key, g.OrderByDescending(a => a.Start)))
                .ToList();
        }
    }
}
