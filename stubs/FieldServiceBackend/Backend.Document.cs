// The backend's /document routes: the service reports of a machine or a mission and their download.
// Documents are the seed's "documents": {id, fileName, createdAt, machineNumber, missionNumber,
// content (base64)}; a report of a mission names the mission of the seed's "missions".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddDocumentRoutes()
        {
            Route("/document/getdocumentsformachine", request => Reports(CustomerDocuments(request).Where(d => (string)d["machineNumber"] == (string)request.Json["machineNumber"])));
            Route("/document/getdocumentsformission", request => Reports(CustomerDocuments(request).Where(d => (string)d["missionNumber"] == (string)request.Json["missionNumber"])));
            Route("/document/downloaddocument", request =>
            {
                var document = CustomerDocuments(request).FirstOrDefault(d => (string)d["id"] == (string)request.Json["documentId"]);
                return document == null ? Status(404, "\"Unknown document\"") : File(Convert.FromBase64String((string)document["content"] ?? string.Empty), (string)document["fileName"]);
            });
        }

        /// <summary>The documents of the customer's machines and of the missions on them.</summary>
        private IEnumerable<JsonObject> CustomerDocuments(Request request)
        {
            var machines = CustomerMachines(request);
            var missions = CustomerMissions(request).Select(m => (string)m["sisMissionId"]).ToList();
            return Section("documents").OfType<JsonObject>().Where(d => machines.Contains((string)d["machineNumber"]) || missions.Contains((string)d["missionNumber"]));
        }

        private Reply Reports(IEnumerable<JsonObject> documents) => Json(new JsonArray(documents.Select(d => (JsonNode)new JsonObject
        {
            ["id"] = (string)d["id"],
            ["fileName"] = (string)d["fileName"],
            ["createdAt"] = Copy(d["createdAt"]),
            ["mission"] = Copy(Section("missions").FirstOrDefault(m => (string)m["sisMissionId"] == (string)d["missionNumber"]))
        }).ToArray()));
    }
}
