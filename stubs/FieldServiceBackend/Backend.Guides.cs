// The backend's /technicalguide routes: the technical guides for a call of the customer, a guide's
// file in a language, and the feedback on a guide. Guides are the seed's "technicalGuides":
// {technicalGuideId, description, errorNumbers, files: {language: HTML}}; a guide is for a call when
// one of its error numbers is among the call's HmiError entries. A solution guide is an action-log entry (ServiceAppDecisionTreeUrl) whose
// description is its link; it counts as recent for 14 days, so a seed entry may give its date as
// "createdInDays" (days from the backend's start).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddGuideRoutes()
        {
            foreach (var entry in Section("calls").SelectMany(c => c["actionLogEntries"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(e => e["createdInDays"] != null))
            {
                entry["creationDate"] = DateTime.UtcNow.AddDays((int)entry["createdInDays"]);
                entry.Remove("createdInDays");
            }
            Route("/technicalguide/getallforcase", request =>
            {
                var language = (string)request.Json["preferredLanguage"];
                return Json(new JsonArray(CallGuides(request, (string)request.Json["callId"]).Select(g =>
                {
                    var languages = (g["files"] as JsonObject ?? new JsonObject()).Select(f => f.Key).ToList();
                    return (JsonNode)new JsonObject
                    {
                        ["technicalGuideId"] = (int)g["technicalGuideId"],
                        ["description"] = (string)g["description"],
                        ["language"] = languages.Contains(language) ? language : languages.FirstOrDefault(),
                        ["availableLanguages"] = new JsonArray(languages.Select(l => (JsonNode)l).ToArray())
                    };
                }).ToArray()));
            });
            Route("/technicalguide/getguidefile", request =>
            {
                var guide = CallGuides(request, (string)request.Json["callId"]).FirstOrDefault(g => (int?)g["technicalGuideId"] == (int?)request.Json["technicalGuideId"]);
                var language = (string)request.Json["language"];
                var html = (string)guide?["files"]?[language ?? string.Empty];
                return html == null ? Status(404, "\"Unknown guide\"") : File(Encoding.UTF8.GetBytes(html), $"technical_guide_{guide["technicalGuideId"]}_{language}.html");
            });
            Route("/technicalguide/sendfeedback", request =>
            {
                var body = request.Json;
                var guide = CallGuides(request, (string)body["callId"]).FirstOrDefault(g => (int?)g["technicalGuideId"] == (int?)body["technicalGuideId"]);
                if (guide == null || !new[] { "Good", "Bad" }.Contains((string)body["rating"]))
                {
                    return Status(400, "\"Unknown guide or no rating\"");
                }
                var feedback = guide["feedback"] as JsonArray ?? (JsonArray)(guide["feedback"] = new JsonArray());
                feedback.Add(new JsonObject { ["callId"] = (string)body["callId"], ["rating"] = (string)body["rating"], ["text"] = (string)body["feedback"], ["userId"] = request.UserId });
                return Json(new JsonObject());
            });
        }

        /// <summary>The guides for a call of the customer (none for an unknown call).</summary>
        private IEnumerable<JsonObject> CallGuides(Request request, string callId)
        {
            var call = FindCall(request, callId);
            if (call == null)
            {
                return Enumerable.Empty<JsonObject>();
            }
            var errorNumbers = (call["actionLogEntries"] as JsonArray ?? new JsonArray()).Where(e => (string)e["type"] == "HmiError").Select(e => (string)e["description"]).ToList();
            return Section("technicalGuides").OfType<JsonObject>().Where(g => (g["errorNumbers"] as JsonArray ?? new JsonArray()).Any(n => errorNumbers.Contains((string)n)));
        }
    }
}
