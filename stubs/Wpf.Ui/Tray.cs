// Stand-in for WPF-UI's tray package (Wpf.Ui.Tray): the notify-icon service. WPF has no tray icon
// of its own, so the stand-in keeps the icon's settings and registers it with its parent window only.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf.Ui.Tray
{
    public interface INotifyIconService
    {
        string TooltipText { get; set; }
        ImageSource Icon { get; set; }
        ContextMenu ContextMenu { get; set; }
        bool IsRegistered { get; }
        void SetParentWindow(Window window);
        bool Register();
    }

    public class NotifyIconService : INotifyIconService
    {
        private Window _parentWindow;

        public string TooltipText { get; set; }
        public ImageSource Icon { get; set; }
        public ContextMenu ContextMenu { get; set; }
        public bool IsRegistered { get; private set; }

        public void SetParentWindow(Window window) => _parentWindow = window;

        /// <summary>
        /// Fails without a parent window or when already registered.
        /// </summary>
        public bool Register()
        {
            if (_parentWindow == null || IsRegistered)
                return false;

            _parentWindow.ContextMenu ??= ContextMenu;
            IsRegistered = true;
            return true;
        }
    }
}

namespace Wpf.Ui.Tray.Controls
{
    /// <summary>
    /// The tray package's control namespace, imported by the app; the icon lives in NotifyIconService.
    /// </summary>
    internal static class NotifyIconNamespace
    {
    }
}
