// The service's web pages that the app checks and opens: the customer information (disruption,
// general, marketing) and the notes of an app update, under /info/<name>. A page is there while the
// seed's "pages" holds its HTML under its name; the app finds them through the AppSpecifics
// settings of those pages (environment variables of the settings' names, see
// 009_ServiceAppCore/src/Resources/AppSpecifics.Designer.cs).
using System.Text;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private static readonly string[] PageNames = { "disruption", "general", "marketing", "update" };

        /// <summary>Puts up (or, with null, takes down) a page.</summary>
        public void SetPage(string name, string html)
        {
            lock (Data)
            {
                var pages = Data["pages"] as JsonObject ?? (JsonObject)(Data["pages"] = new JsonObject());
                pages[name] = html;
            }
        }

        /// <summary>The page's address (for the environment variable of its AppSpecifics setting).</summary>
        public string PageUrl(string name) => $"{Url}info/{name}";

        private void AddPageRoutes()
        {
            foreach (var name in PageNames)
            {
                Route($"/info/{name}", request => (string)Data["pages"]?[name] is string html
                    ? new Reply(200, Encoding.UTF8.GetBytes(html), "text/html")
                    : Status(404), authenticated: false);
            }
        }
    }
}
