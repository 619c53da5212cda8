using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// The view model of a root tab: RootPage tells it when its tab is selected, shows its icon,
    /// logs the switch to it and refreshes it.
    /// </summary>
    public interface ITabbedPage
    {
        bool IsSelected { get; set; }
        string CurrentIcon { get; }
        void LogPageTransition();
        Task Refresh();
    }
}
