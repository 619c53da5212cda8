// The backend's /sparepartorder route: a spare-part order (or offer) of the customer by its order id,
// with its positions and their parcels' tracking links. Orders are the seed's "sparePartOrders" in
// their wire form (orderId, sapOrderNumber, orderDate, isOffer, positions) plus "customerNo"; a call's
// action-log entry of type SparePartOrder names its order in "relatedSisId".
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddOrderRoutes()
        {
            Route("/sparepartorder/getsparepartorder", request =>
            {
                var order = CustomerItems(request, "sparePartOrders").FirstOrDefault(o => (int?)o["orderId"] == (int?)request.Json["orderId"]);
                return order == null ? Status(404, "\"Unknown order\"") : Json(Copy(order));
            });
        }
    }
}
