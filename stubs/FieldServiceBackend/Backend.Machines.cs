// The backend's /machinelogbook routes: the logbook of a machine of the customer, a new entry, an
// attachment of an entry uploaded (the file as the body, the entry's id in the "EntryId" header) and
// downloaded. Entries are the seed's "logbook" in their wire form (id, title, description, eventType,
// creationDate, contact, attachments {id, fileName, fileSize, mimeType}) plus "machineNumber"; an
// attachment keeps its file as "content" (base64).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddMachineRoutes()
        {
            Route("/machinelogbook/entriesformachine", request =>
            {
                var machine = (string)request.Json["equipmentNumber"];
                return !CustomerMachines(request).Contains(machine)
                    ? Status(404, "\"Unknown machine\"")
                    : Json(new JsonArray(CustomerLogbook(request).Where(e => (string)e["machineNumber"] == machine).Select(LogbookAnswer).ToArray()));
            });
            Route("/machinelogbook/createentry", request =>
            {
                var body = request.Json;
                var machine = (string)body["equipmentNumber"];
                if (!CustomerMachines(request).Contains(machine))
                {
                    return Status(404, "\"Unknown machine\"");
                }
                if (string.IsNullOrEmpty((string)body["title"]) || string.IsNullOrEmpty((string)body["eventType"]))
                {
                    return Status(400, "\"No title or event type\"");
                }
                var entry = new JsonObject
                {
                    ["id"] = Section("logbook").Select(e => (int?)e["id"] ?? 0).DefaultIfEmpty(0).Max() + 1,
                    ["machineNumber"] = machine,
                    ["title"] = (string)body["title"],
                    ["description"] = (string)body["description"],
                    ["eventType"] = (string)body["eventType"],
                    ["creationDate"] = DateTime.UtcNow,
                    ["contact"] = Copy(body["contact"]),
                    ["attachments"] = new JsonArray()
                };
                Section("logbook").Add(entry);
                return Json(LogbookAnswer(entry));
            });
            Route("/machinelogbook/addattachment", request =>
            {
                var entry = CustomerLogbook(request).FirstOrDefault(e => ((int?)e["id"])?.ToString() == request.Headers["EntryId"]);
                if (entry == null || request.Body.Length == 0)
                {
                    return Status(400, "\"No logbook entry or no file\"");
                }
                var id = LogbookAttachments(Section("logbook").OfType<JsonObject>()).Select(a => (int?)a["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                var (mimeType, extension) = FileType(request.Body);
                var attachments = entry["attachments"] as JsonArray ?? (JsonArray)(entry["attachments"] = new JsonArray());
                attachments.Add(new JsonObject
                {
                    ["id"] = id,
                    ["fileName"] = $"attachment_{id}{extension}",
                    ["fileSize"] = request.Body.Length,
                    ["mimeType"] = mimeType,
                    ["content"] = Convert.ToBase64String(request.Body)
                });
                return Json(new JsonObject());
            });
            Route("/machinelogbook/downloadattachment", request =>
            {
                var attachment = LogbookAttachments(CustomerLogbook(request)).FirstOrDefault(a => (int?)a["id"] == (int?)request.Json["id"]);
                return attachment == null ? Status(404, "\"Unknown attachment\"") : File(Convert.FromBase64String((string)attachment["content"] ?? string.Empty), (string)attachment["fileName"]);
            });
        }

        /// <summary>The logbook entries of the customer's machines.</summary>
        private IEnumerable<JsonObject> CustomerLogbook(Request request)
        {
            var machines = CustomerMachines(request);
            return Section("logbook").OfType<JsonObject>().Where(e => machines.Contains((string)e["machineNumber"]));
        }

        /// <summary>The machine numbers of the customer's products.</summary>
        private List<string> CustomerMachines(Request request) => CustomerItems(request, "products").Select(p => (string)p["productNumber"]).ToList();

        private static IEnumerable<JsonObject> LogbookAttachments(IEnumerable<JsonObject> entries) =>
            entries.SelectMany(e => e["attachments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        /// <summary>An entry as the app gets it: without the machine and the attachments' content.</summary>
        private static JsonNode LogbookAnswer(JsonObject entry)
        {
            var answer = Copy(entry).AsObject();
            answer.Remove("machineNumber");
            foreach (var attachment in answer["attachments"] as JsonArray ?? new JsonArray())
            {
                attachment.AsObject().Remove("content");
            }
            return answer;
        }

        /// <summary>The type of an uploaded file by its first bytes: a JPEG or PNG picture, else plain data.</summary>
        private static (string MimeType, string Extension) FileType(byte[] content) =>
            content.Length > 3 && content[0] == 0xFF && content[1] == 0xD8 ? ("image/jpeg", ".jpg")
            : content.Length > 4 && content[0] == 0x89 && content[1] == (byte)'P' && content[2] == (byte)'N' && content[3] == (byte)'G' ? ("image/png", ".png")
            : ("application/octet-stream", ".bin");
    }
}
