// The backend's /user routes: the API ticket for an identity access token, the user's details and
// country configuration, the user's preferred machines. Users are the seed's "users" (the wire form of
// the user details, plus "mailConfirmed" and the preferred machines).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddUserRoutes()
        {
            Route("/user/createticket", CreateTicket, authenticated: false);
            Route("/user/getuserdetails", request => Json(Copy(request.User)));
            Route("/user/getcountryconfiguration", request => Json(new JsonObject
            {
                ["countryCode"] = (string)request.User["country"],
                ["myValdanoType"] = (string)request.User["myValdanoType"] ?? "None"
            }));
            Route("/user/getpreferredmachines", request => Json(new JsonObject { ["preferredMachines"] = Copy(request.User["preferredMachines"]) ?? new JsonArray() }));
            Route("/user/setpreferredmachines", request =>
            {
                request.User["preferredMachines"] = Copy(request.Json["preferredMachines"]) ?? new JsonArray();
                return Json(new JsonObject { ["preferredMachines"] = Copy(request.User["preferredMachines"]) });
            });
            Route("/user/getpreferredmachinesactive", request => Json(new JsonObject { ["preferredMachinesActive"] = (bool?)request.User["preferredMachinesActive"] ?? false }));
            Route("/user/setpreferredmachinesactive", request =>
            {
                request.User["preferredMachinesActive"] = (bool?)request.Json["active"] ?? false;
                return Json(new JsonObject { ["preferredMachinesActive"] = (bool)request.User["preferredMachinesActive"] });
            });
        }

        /// <summary>
        /// A ticket for the Bearer access token; refused (403 with the reason the app knows) for a
        /// client older than the seed's "minimumApiVersion", an unconfirmed mail address or a user
        /// without a customer.
        /// </summary>
        private Reply CreateTicket(Request request)
        {
            var ticket = NewTicket(BearerToken(request));
            if (ticket == null)
            {
                return Status(401);
            }
            var user = FindUser(tickets[ticket]);
            var minimum = (string)Data["minimumApiVersion"];
            string refusal = null;
            if (minimum != null && (!Version.TryParse((string)request.Json["apiVersion"], out var version) || version < Version.Parse(minimum)))
            {
                refusal = "CLIENT_UPDATE_REQUIRED";
            }
            else if ((bool?)user["mailConfirmed"] == false)
            {
                refusal = "MyVALDANOMailUnconfirmed";
            }
            else if (string.IsNullOrEmpty((string)user["customerNo"]))
            {
                refusal = "NoCustomer";
            }
            if (refusal != null)
            {
                tickets.Remove(ticket);
                return Status(403, $"\"{refusal}\"");
            }
            return Json(new JsonObject { ["token"] = ticket });
        }
    }
}
