/*
 * Loads one spare-part order through ISparePartOrderService and exposes its heading, number, date,
 * positions and tracking links for display. Prepare keeps the selection parameter. Initialize then
 * parses the action log entry's RelatedSisId as the order id, fetches the order and raises change
 * notification for all properties. That notification is needed because every display property is
 * computed from the stored parameter and order fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    /// <summary>
    /// A spare-part order (or offer) of a call's action log, by the order id the entry relates to:
    /// its positions and the links to track its parcels.
    /// </summary>
    public class SparePartOrderDetailsViewModel : MvxNavigationViewModel<SparePartOrderDetailSelectionParameter>
    {
        private readonly ISparePartOrderService sparePartOrderService;
        private readonly IExceptionHandler exceptionHandler;
        private SparePartOrderDetailSelectionParameter parameter;
        private SparePartInfoResponseDto order;

        public SparePartOrderDetailsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            ISparePartOrderService sparePartOrderService, IExceptionHandler exceptionHandler, ILauncherService launcherService) : base(logFactory, navigationService)
        {
            this.sparePartOrderService = sparePartOrderService;
            this.exceptionHandler = exceptionHandler;
            GoToTrackingCommand = new MvxAsyncCommand<string>(link => launcherService.OpenUri(new Uri(link)));
        }

        public string EquipmentMainText => parameter?.EquipmentMainText;
        public string EquipmentSubText => parameter?.EquipmentSubText;
        /// <summary>
        /// Prefers the SAP order number and falls back to OrderId. The value is null until the
        /// order is loaded.
        /// </summary>
        public string OrderNumber => (order?.SapOrderNumber ?? order?.OrderId)?.ToString();
        public DateTime? Date => order?.OrderDate;
        public string OrderHeading => order?.IsOffer == true ? AppResources.txt_spare_part_offer : AppResources.txt_spare_part_order;
        /// <summary>
        /// This is an empty sequence before loading or when the order has no positions, so
        /// TrackingLinks then yields an empty list.
        /// </summary>
        public IEnumerable<SparePartInfoPositionDto> Positions => order?.Positions ?? Enumerable.Empty<SparePartInfoPositionDto>();
        /// <summary>
        /// Blank links are dropped and duplicates removed. Positions with links "a", "", "a", "b"
        /// give ["a", "b"]. The list is built anew on every get.
        /// </summary>
        public IList<string> TrackingLinks => Positions.Select(p => p.TrackingLink).Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToList();
        public bool IsTrackingLinkAvailable => TrackingLinks.Any();
        public IMvxAsyncCommand<string> GoToTrackingCommand { get; }

        public override void Prepare(SparePartOrderDetailSelectionParameter selection)
        {
            parameter = selection;
        }

        public override Task Initialize() => exceptionHandler.HandleFunction(async () =>
        {
            // int.Parse runs inside the function passed to HandleFunction, so an id such as "12a"
            // throws there.
            order = await sparePartOrderService.GetSparePartOrdersForOrderId(int.Parse(parameter.ActionLogEntry.RelatedSisId));
            await RaiseAllPropertiesChanged();
        });
    }
}
