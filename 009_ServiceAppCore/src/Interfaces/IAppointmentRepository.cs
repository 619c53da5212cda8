/*
 * Appointment store: cached list, asynchronous refresh, and items grouped as calendar months for
 * the last month.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IAppointmentRepository
    {
        IList<Appointment> GetItems();
        Task Refresh();
        IList<CalendarMonth> GetItemsForLastMonth();
    }
}
