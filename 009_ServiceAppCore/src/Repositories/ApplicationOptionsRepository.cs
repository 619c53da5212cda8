/*
 * Fetches the application option DTO trees from the service and keeps the raw array. On each read,
 * the array is mapped recursively into option objects. RefreshIfEmpty fetches only while that
 * array holds nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    /// <summary>The option trees of a call's application topic, kept until Reset; each GetStored gives new, unchosen options.</summary>
    public class ApplicationOptionsRepository : IApplicationOptionsRepository
    {
        private readonly IApplicationOptionsService applicationOptionsService;
        /// <summary>
        /// Starts empty, so GetStored before any refresh returns an empty array.
        /// </summary>
        private ApplicationOptionsResponseDto[] options = Array.Empty<ApplicationOptionsResponseDto>();

        public ApplicationOptionsRepository(IApplicationOptionsService applicationOptionsService)
        {
            this.applicationOptionsService = applicationOptionsService;
        }

        public ApplicationOption[] GetStored() => options.Select(ToOption).ToArray();

        public async Task Refresh()
        {
            // Replaces the whole stored array with the service's answer.
            options = await applicationOptionsService.GetApplicationOptions();
        }

        public async Task RefreshIfEmpty()
        {
            if (!options.Any())
            {
                await Refresh();
            }
        }

        public void Reset() => options = Array.Empty<ApplicationOptionsResponseDto>();

        /// <summary>
        /// Recurses through the children, so a DTO whose Children is null maps to an option with
        /// null children, not an empty list.
        /// </summary>
        private static ApplicationOption ToOption(ApplicationOptionsResponseDto dto) =>
            new ApplicationOption(dto.Id, dto.Name, dto.Children?.Select(ToOption).ToList());
    }
}
