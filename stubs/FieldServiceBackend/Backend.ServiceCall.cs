// The backend's /servicecall routes: the customer's calls and their action logs (create, amend,
// close request, callback, visual assistance, error numbers, chat entries handled, media uploaded,
// delete), the lists a new call is made from (products, software, notification types, application
// options), push registration and the customer's service-app flag. Calls are the seed's "calls" in
// their wire form plus "customerNo"; an action-log entry may carry a "document" ({fileName, content
// (base64)}) that the app downloads. Calls, products and users belong to a customer ("customerNo").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddServiceCallRoutes()
        {
            Route("/servicecall/isserviceappavailableforcountry", request => Json(new JsonObject
            {
                ["isServiceAppAvailable"] = Data["serviceAppCountries"] is not JsonArray countries || countries.Any(c => (string)c == (string)request.User["country"])
            }));
            Route("/servicecall/getproducts", request => Json(new JsonArray(CustomerItems(request, "products")
                .Where(p => (bool?)request.Json["filterSubEquipments"] != true || string.IsNullOrEmpty((string)p["mainEquipment"]))
                .Select(Copy).ToArray())));
            Route("/servicecall/getsoftware", request => Json(Copy(Section("software"))));
            Route("/servicecall/getnotificationtypes", request => Json(Copy(Section("notificationTypes"))));
            Route("/servicecall/getapplicationtopicoptions", request => Json(Copy(Section("applicationOptions"))));
            Route("/servicecall/getcases", request => Json(new JsonArray(CustomerItems(request, "calls").Select(CallAnswer).ToArray())));
            Route("/servicecall/createcase", CreateCase);
            Route("/servicecall/deletecase", request =>
            {
                var call = FindCall(request, (string)request.Json["callId"]);
                if (call == null || (string)call["callState"] != "CallInMyValdano")
                {
                    return Status(400, "\"Only a draft of the portal can be deleted\"");
                }
                Section("calls").Remove(call);
                return Json(new JsonObject());
            });
            Route("/servicecall/amendcase", request => AddToCall(request, "CaseAmended"));
            Route("/servicecall/closerequest", request => AddToCall(request, "CloseRequest"));
            Route("/servicecall/requestassistance", request => AddToCall(request, "VisualAssistanceRequested"));
            Route("/servicecall/createcallback", request =>
            {
                var contact = request.Json["callBackContact"];
                return AddToCall(request, "CallbackRequest", $"{request.Json["description"]}\n{contact?["firstName"]} {contact?["lastName"]}, {contact?["phone"]}");
            });
            Route("/servicecall/adderrornumbers", request =>
            {
                var call = FindCall(request, (string)request.Json["callId"]);
                if (call == null)
                {
                    return Status(404, "\"Unknown call\"");
                }
                var numbers = (request.Json["hmiErrorsWithInfo"] as JsonArray ?? new JsonArray()).Select(e => (string)e["errorNumber"]).ToList();
                foreach (var number in numbers)
                {
                    AddEntry(call, request.User, "HmiError", number);
                }
                return Json(new JsonObject { ["HasTechnicalGuides"] = HasTechnicalGuides(numbers) });
            });
            Route("/servicecall/updateactionlogentrytype", request =>
            {
                var entry = FindEntry(request, (int?)request.Json["actionLogEntryId"]);
                if (entry == null)
                {
                    return Status(404, "\"Unknown action log entry\"");
                }
                entry["type"] = (string)request.Json["newType"];
                return Json(new JsonObject());
            });
            Route("/servicecall/uploadmedia", request =>
            {
                var call = FindCall(request, request.Headers["CallId"]);
                if (call == null || request.Body.Length == 0)
                {
                    return Status(400, "\"No call or no media\"");
                }
                var video = request.Body.Length > 8 && Encoding.ASCII.GetString(request.Body, 4, 4) == "ftyp";
                var entry = AddEntry(call, request.User, video ? "VideoUploaded" : "ImageUploaded", null);
                entry["description"] = $"{(video ? "video" : "image")}_{entry["id"]}{(video ? ".mp4" : ".jpg")}";
                entry["document"] = new JsonObject { ["fileName"] = (string)entry["description"], ["content"] = Convert.ToBase64String(request.Body) };
                return Json(new JsonObject());
            });
            Route("/servicecall/getdocumentforactionlogentry", request =>
            {
                var document = FindEntry(request, (int?)request.Json["actionLogEntryId"])?["document"];
                return document == null ? Status(404, "\"No document\"") : File(Convert.FromBase64String((string)document["content"]), (string)document["fileName"]);
            });
            Route("/servicecall/getmissionforactionlogentry", request =>
            {
                var entry = FindEntry(request, (int?)request.Json["actionLogEntryId"]);
                var mission = Section("missions").FirstOrDefault(m => entry != null && (string)m["sisMissionId"] == (string)entry["relatedSisId"]);
                return mission == null ? Status(404, "\"No mission\"") : Json(Copy(mission));
            });
            Route("/servicecall/registerforpushnotification", request => DeviceToken(request, true));
            Route("/servicecall/unregisterforpushnotification", request => DeviceToken(request, false));
            Route("/servicecall/setserviceappflagforcustomer", request =>
            {
                foreach (var user in Section("users").Where(u => (string)u["customerNo"] == (string)request.User["customerNo"]))
                {
                    user["serviceAppFlag"] = (bool?)request.Json["serviceAppFlag"] ?? false;
                }
                return Json(new JsonObject());
            });
        }

        /// <summary>
        /// A new call of the request's user (or, for a call id already known, the case made before: a
        /// resent call is not made twice). A piece of equipment the customer does not have makes no case.
        /// </summary>
        private Reply CreateCase(Request request)
        {
            var body = request.Json;
            var callId = (string)body["callId"];
            if (string.IsNullOrEmpty(callId))
            {
                return Status(400, "\"No call id\"");
            }
            var known = FindCall(request, callId);
            if (known != null)
            {
                return Json(new JsonArray(new JsonObject { ["sisCaseId"] = (string)known["sisCaseId"] }));
            }
            var equipment = (string)body["equipmentNo"];
            if (equipment != null && !CustomerMachines(request).Contains(equipment))
            {
                return Json(new JsonArray(new JsonObject { ["sisErrorCode"] = "EquipmentDoesNotExist" }));
            }
            var user = request.User;
            var call = new JsonObject
            {
                ["callId"] = callId,
                ["sisCaseId"] = (Section("calls").Select(c => long.TryParse((string)c["sisCaseId"], out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString(),
                ["customerNo"] = (string)user["customerNo"],
                ["product"] = equipment,
                ["reportingUser"] = (string)user["userId"],
                ["reportingUserContact"] = Copy(body["callBackContact"]),
                ["callBackContact"] = Copy(body["callBackContact"]),
                ["notificationType"] = (int?)body["notificationType"] ?? 0,
                ["description"] = string.Join("\n", new[] { (string)body["description"] }.Concat((body["additionalText"] as JsonArray ?? new JsonArray()).Select(t => (string)t)).Where(t => !string.IsNullOrEmpty(t))),
                ["callState"] = "CallOpen",
                ["applicationTopicOptions"] = Copy(body["applicationTopicOptions"]),
                ["purchaseOrderNumber"] = (string)body["purchaseOrderNumber"],
                ["creationDate"] = DateTime.UtcNow,
                ["isPredictive"] = false,
                ["actionLogEntries"] = new JsonArray()
            };
            if (body["software"] is JsonObject software)
            {
                call["notificationType"] = -100;
                call["Software"] = new JsonObject
                {
                    ["ProductNo"] = (string)software["productNo"],
                    ["SoftwareType"] = (string)software["softwareType"],
                    ["SoftwareModule"] = (string)software["softwareModule"],
                    ["IsLicenseIssue"] = (bool?)software["isLicenseIssue"] ?? false,
                    ["IsInstallationProblem"] = (bool?)software["isInstallationProblem"] ?? false,
                    ["SoftwareProblemClassification"] = (int?)software["softwareProblemClassification"]
                };
            }
            Section("calls").Add(call);
            AddEntry(call, user, "CaseCreated", (string)call["description"]);
            foreach (var error in body["hmiErrorsWithInfo"] as JsonArray ?? new JsonArray())
            {
                AddEntry(call, user, "HmiError", (string)error["errorNumber"]);
            }
            return Json(new JsonArray(new JsonObject { ["sisCaseId"] = (string)call["sisCaseId"], ["isOutsideOfServiceHours"] = false }));
        }

        /// <summary>An action-log entry of the user on a call of the request's body ("callId", "description").</summary>
        private Reply AddToCall(Request request, string type, string description = null)
        {
            var call = FindCall(request, (string)request.Json["callId"]);
            if (call == null)
            {
                return Status(404, "\"Unknown call\"");
            }
            if ((string)call["callState"] == "CallClosed")
            {
                return Status(400, "\"The call is closed\"");
            }
            AddEntry(call, request.User, type, description ?? (string)request.Json["description"]);
            return Json(new JsonObject());
        }

        private JsonObject AddEntry(JsonObject call, JsonObject user, string type, string description)
        {
            var entries = call["actionLogEntries"] as JsonArray ?? (JsonArray)(call["actionLogEntries"] = new JsonArray());
            var entry = new JsonObject
            {
                ["id"] = Section("calls").SelectMany(c => c["actionLogEntries"] as JsonArray ?? new JsonArray()).Select(e => (int?)e["id"] ?? 0).DefaultIfEmpty(0).Max() + 1,
                ["type"] = type,
                ["description"] = description,
                ["creationDate"] = DateTime.UtcNow,
                ["firstName"] = (string)user["firstName"],
                ["lastName"] = (string)user["surname"]
            };
            entries.Add(entry);
            return entry;
        }

        /// <summary>Whether a technical guide (the seed's "technicalGuides") is known for one of the error numbers.</summary>
        private bool HasTechnicalGuides(IList<string> errorNumbers) =>
            Section("technicalGuides").Any(g => (g["errorNumbers"] as JsonArray)?.Any(n => errorNumbers.Contains((string)n)) == true);

        private Reply DeviceToken(Request request, bool register)
        {
            var tokens = request.User["deviceTokens"] as JsonArray ?? (JsonArray)(request.User["deviceTokens"] = new JsonArray());
            var token = (string)request.Json["deviceToken"];
            foreach (var known in tokens.Where(t => (string)t == token).ToList())
            {
                tokens.Remove(known);
            }
            if (register)
            {
                tokens.Add(token);
            }
            return Json(new JsonObject());
        }

        /// <summary>The items of a section that belong to the request user's customer.</summary>
        protected IEnumerable<JsonObject> CustomerItems(Request request, string section) =>
            Section(section).OfType<JsonObject>().Where(i => (string)i["customerNo"] == (string)request.User["customerNo"]);

        private JsonObject FindCall(Request request, string callId) => CustomerItems(request, "calls").FirstOrDefault(c => (string)c["callId"] == callId);

        private JsonObject FindEntry(Request request, int? entryId) => CustomerItems(request, "calls")
            .SelectMany(c => c["actionLogEntries"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(e => (int?)e["id"] == entryId);

        /// <summary>A call as the app gets it: without the documents' content.</summary>
        private static JsonNode CallAnswer(JsonObject call)
        {
            var answer = Copy(call);
            foreach (var entry in answer["actionLogEntries"] as JsonArray ?? new JsonArray())
            {
                entry.AsObject().Remove("document");
            }
            return answer;
        }
    }
}
