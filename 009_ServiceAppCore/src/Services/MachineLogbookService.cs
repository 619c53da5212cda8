/*
 * Reads and creates machine logbook entries through authenticated POST calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class MachineLogbookService : IMachineLogbookService
    {
        private readonly IApiClient apiClient;

        public MachineLogbookService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        /// <summary>
        /// Returns every entry for one equipment number, as received from the server.
        /// </summary>
        public async Task<IEnumerable<Logbook>> EntriesForMachine(string equipmentNumber)
        {
            var request = new EntriesForMachineRequest()
            {
                EquipmentNumber = equipmentNumber
            };

            IEnumerable<Logbook> response = await apiClient
                .PostRequestAuthenticated<IEnumerable<Logbook>, BaseRequest>(
                    "/machinelogbook/entriesformachine",
                    request);

            return response;
        }

        public async Task<Logbook> CreateEntry(Logbook logbook, Product product)
        {
            // The equipment number comes from the product, not from the logbook, and the reporting
            // user's contact is sent as the call-back contact.
            var request = new CreateLogbookEntryRequest
            {
                EquipmentNumber = product.ProductNumber,
                Title = logbook.Title,
                Description = logbook.Description,
                EventType = logbook.EventType,
                CallBackContact = logbook.ReportingUserContact
            };

            Logbook response = await apiClient
                .PostRequestAuthenticated<Logbook, BaseRequest>("/machinelogbook/createentry", request);

            // Returns the entry that the server sent back, not the logbook object passed in.
            return response;
        }
    }
}
