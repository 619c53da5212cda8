// The backend's /appointment routes: the customer's missions as calendar appointments, a mission by
// its number and the feedback on a mission. Missions are the seed's "missions" in their wire form
// (sisMissionId, type, description, serviceCallId, state, isFeedbackDesired, technician, scheduling,
// contact) plus "machineNumber", "customerNo" and "created"; a seed mission may give its start as
// "startInDays" (days from the backend's start, at 8:00 UTC) and "hours" instead of a scheduling.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddCalendarRoutes()
        {
            foreach (var mission in Section("missions").OfType<JsonObject>().Where(m => m["startInDays"] != null))
            {
                var start = DateTime.UtcNow.Date.AddDays((int)mission["startInDays"]).AddHours(8);
                mission["scheduling"] = new JsonObject { ["start"] = start, ["end"] = start.AddHours((int?)mission["hours"] ?? 2) };
                mission.Remove("startInDays");
                mission.Remove("hours");
            }
            Route("/appointment/findmissionitems", request => Json(new JsonArray(CustomerMissions(request)
                .Where(m => m["scheduling"]?["start"] != null)
                .Select(m => (JsonNode)new JsonObject
                {
                    ["missionNumber"] = (string)m["sisMissionId"],
                    ["assignmentType"] = (string)m["type"],
                    ["equipmentNumber"] = (string)m["machineNumber"],
                    ["equipmentType"] = (string)Section("products").FirstOrDefault(p => (string)p["productNumber"] == (string)m["machineNumber"])?["title"],
                    ["created"] = Copy(m["created"] ?? m["scheduling"]["start"]),
                    ["start"] = Copy(m["scheduling"]["start"]),
                    ["end"] = Copy(m["scheduling"]["end"] ?? m["scheduling"]["start"])
                }).ToArray())));
            Route("/appointment/findmissionbyid", request =>
            {
                var mission = CustomerMissions(request).FirstOrDefault(m => (string)m["sisMissionId"] == (string)request.Json["missionNumber"]);
                return mission == null ? Status(404, "\"Unknown mission\"") : Json(Copy(mission));
            });
            Route("/appointment/sendfeedback", request =>
            {
                var body = request.Json;
                var mission = CustomerMissions(request).FirstOrDefault(m => (string)m["sisMissionId"] == (string)body["missionId"]);
                if (mission == null)
                {
                    return Status(404, "\"Unknown mission\"");
                }
                if ((bool?)mission["isFeedbackDesired"] != true || !new[] { "Good", "Bad" }.Contains((string)body["rating"]))
                {
                    return Status(400, "\"No feedback asked for or no rating\"");
                }
                mission["feedback"] = new JsonObject { ["rating"] = (string)body["rating"], ["text"] = (string)body["feedback"], ["userId"] = request.UserId };
                mission["isFeedbackDesired"] = false;
                return Json(Copy(mission));
            });
        }

        /// <summary>The missions of the customer and of its machines.</summary>
        private IEnumerable<JsonObject> CustomerMissions(Request request)
        {
            var machines = CustomerMachines(request);
            return Section("missions").OfType<JsonObject>().Where(m => machines.Contains((string)m["machineNumber"]) || (string)m["customerNo"] == (string)request.User["customerNo"]);
        }
    }
}
