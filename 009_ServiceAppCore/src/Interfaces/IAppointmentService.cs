/*
 * Finds appointments asynchronously and returns them as a sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IAppointmentService
    {
        Task<IEnumerable<Appointment>> FindItems();
    }
}
