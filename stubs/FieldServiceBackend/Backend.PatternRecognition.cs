// The backend's spare-part routes of the pattern recognition: articles by material number, their part
// categories (named in the user's language), the articles of a category, which articles a machine of
// the customer uses (/equipment/getmaterialusage) and an article's shop page (/article/getshopurl).
// Articles are the seed's "articles": {matNo, description, salesUnit, categoryIds, keywords,
// machineNumbers}; categories the seed's "partCategories": {categoryId, name, titles: {language:
// title}}; the shop is the seed's "shopUrl".
// It also stands in for the image-search service (the app's Nyris searcher) at /imagesearch: the body
// is the picture, here a text of what it shows; the offers are the articles whose description and
// keywords hold its words, scored by the share of words found, and the categories those of the offers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private void AddPatternRecognitionRoutes()
        {
            Route("/patternrecognition/getsparesinfoformaterialnumbers", request => Json(new JsonArray(
                (request.Json["matNos"] as JsonArray ?? new JsonArray()).Select(n => (string)n).Distinct()
                .Select(n => Article(n)).Where(a => a != null)
                .Select(a => (JsonNode)new JsonObject { ["matNo"] = (string)a["matNo"], ["description"] = (string)a["description"], ["salesUnit"] = (string)a["salesUnit"] }).ToArray())));
            Route("/patternrecognition/getcategoriesformaterialnumber", request => Categories(request,
                c => (Article((string)request.Json["matNo"])?["categoryIds"] as JsonArray ?? new JsonArray()).Any(id => (int)id == (int)c["categoryId"])));
            Route("/patternrecognition/getlocalizedcategories", request => Categories(request,
                c => (request.Json["categoryNames"] as JsonArray ?? new JsonArray()).Any(n => (string)n == (string)c["name"])));
            Route("/patternrecognition/getpartsforcategoryid", request => Json(new JsonArray(Section("articles")
                .Where(a => (a["categoryIds"] as JsonArray ?? new JsonArray()).Any(id => (int)id == (int?)request.Json["categoryId"]))
                .Select(a => (JsonNode)new JsonObject { ["matNo"] = (string)a["matNo"] }).ToArray())));
            Route("/equipment/getmaterialusage", request =>
            {
                var machine = (string)request.Json["equipmentNumber"];
                if (!CustomerMachines(request).Contains(machine))
                {
                    return Status(404, "\"Unknown machine\"");
                }
                return Json(new JsonObject
                {
                    ["equipmentNumber"] = machine,
                    ["materialUsage"] = new JsonArray((request.Json["materialNumbers"] as JsonArray ?? new JsonArray()).Select(n => (JsonNode)new JsonObject
                    {
                        ["materialNumber"] = (string)n,
                        ["isUsed"] = (Article((string)n)?["machineNumbers"] as JsonArray ?? new JsonArray()).Any(m => (string)m == machine)
                    }).ToArray())
                });
            });
            Route("/article/getshopurl", request =>
            {
                var article = Article((string)request.Json["materialNumber"]);
                return article == null ? Status(404, "\"Unknown article\"") : Json(new JsonObject { ["productDetailPage"] = $"{Data["shopUrl"]}/article/{article["matNo"]}" });
            });
            Route("/imagesearch", request =>
            {
                var words = Words(request.Text);
                var offers = Section("articles")
                    .Select(a => (Article: a, Score: words.Count(Words($"{a["description"]} {string.Join(" ", a["keywords"] as JsonArray ?? new JsonArray())}").Contains) / (float)Math.Max(words.Count, 1)))
                    .Where(o => o.Score > 0).OrderByDescending(o => o.Score).ToList();
                var categories = Section("partCategories")
                    .Select(c => (Name: (string)c["name"], Score: offers.Where(o => (o.Article["categoryIds"] as JsonArray ?? new JsonArray()).Any(id => (int)id == (int)c["categoryId"])).Select(o => o.Score).DefaultIfEmpty(0).Max()))
                    .Where(c => c.Score > 0).OrderByDescending(c => c.Score);
                return Json(new JsonObject
                {
                    ["offers"] = new JsonArray(offers.Select(o => (JsonNode)new JsonObject { ["matNo"] = (string)o.Article["matNo"], ["score"] = o.Score }).ToArray()),
                    ["categories"] = new JsonArray(categories.Select(c => (JsonNode)new JsonObject { ["name"] = c.Name, ["score"] = c.Score }).ToArray())
                });
            }, authenticated: false);
        }

        private JsonObject Article(string matNo) => Section("articles").OfType<JsonObject>().FirstOrDefault(a => (string)a["matNo"] == matNo);

        /// <summary>The part categories that match, titled in the user's language (else in English, else by name).</summary>
        private Reply Categories(Request request, Func<JsonObject, bool> match) => Json(new JsonArray(Section("partCategories").OfType<JsonObject>().Where(match)
            .Select(c => (JsonNode)new JsonObject
            {
                ["categoryId"] = (int)c["categoryId"],
                ["category"] = (string)c["titles"]?[(string)request.User["language"] ?? "en"] ?? (string)c["titles"]?["en"] ?? (string)c["name"]
            }).ToArray()));

        private static HashSet<string> Words(string text) =>
            new HashSet<string>((text ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', ',', '.', '-', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
