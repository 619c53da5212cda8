/*
 * Loads appointment mission items by sending an empty base request through the shared API client's
 * authenticated POST and returning the sequence of appointments it yields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class AppointmentService : IAppointmentService
    {
        private readonly IApiClient apiClient;

        public AppointmentService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<IEnumerable<Appointment>> FindItems()
        {
            var request = new BaseRequest();
            return await apiClient.PostRequestAuthenticated<IEnumerable<Appointment>, BaseRequest>("/appointment/findmissionitems", request);
        }
    }
}
