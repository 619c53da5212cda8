// The service's web pages that the app checks and opens: the customer information (disruption,
// general, marketing) and the notes of an app update, under /info/<name>. A page is there while the
// seed's "pages" holds its HTML under its name; the app finds them through the AppSpecifics
// settings of those pages (environment variables of the settings' names, see
// 009_ServiceAppCore/src/Resources/AppSpecifics.Designer.cs).
using System.Text;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private static readonly string[] PageNames = { "disruption", "general", "marketing", "update" };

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
