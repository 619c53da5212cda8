/*
 * Reacts to connection-type changes reported by NetworkServiceBase by swapping the connection icon
 * on the top page of App.Navigation. Each toolbar item showing connected.png or disconnected.png
 * is removed, and a new item whose icon matches IsWifiConnection() is appended.
 */
using ServiceApp.Core.Interface;
using Xamarin.Forms;

namespace ServiceApp.Interface
{
    public class NetworkService : NetworkServiceBase
    {
        public override void ConnectionTypeChanged()
        {
            ToggleDeviceIcon(IsWifiConnection());
        }

        void ToggleDeviceIcon(bool connected)
        {
            var page = GetCurrentPage();

            var items = page.ToolbarItems;

            for (var i = 0; i < items.Count; i++)
            {
                // Removing at i shifts later items left, and the replacement is added at the end.
                // The icon item therefore moves to the last position.
                if (items[i].Icon.File.Equals("connected.png") || items[i].Icon.File.Equals("disconnected.png"))
                {
                    page.ToolbarItems.RemoveAt(i);
                    if (connected)
                        page.ToolbarItems.Add(new ToolbarItem { Icon = "connected.png" });
                    else
                        page.ToolbarItems.Add(new ToolbarItem { Icon = "disconnected.png" });
                }
            }
        }

        /// <summary>
        /// The top page of the navigation shown (Home's detail, or the main navigation page).
        /// </summary>
        Page GetCurrentPage()
        {
            // The last entry of NavigationStack is the top page.
            var currenIndex = App.Navigation.NavigationStack.Count - 1;
            return App.Navigation.NavigationStack[currenIndex];
        }
    }
}
