// Stand-in for the services of WPF-UI (namespace Wpf.Ui) that the ServiceApp registers and calls:
// snackbar, content dialog host, navigation, theme and taskbar.
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    public interface ISnackbarService
    {
        void SetSnackbarPresenter(SnackbarPresenter contentPresenter);

        void Show(string title, string message, ControlAppearance appearance = ControlAppearance.Secondary,
            IconElement icon = null, TimeSpan timeout = default);
    }

    /// <summary>
    /// Hands messages to the presenter on its dispatcher; without a presenter they are dropped.
    /// </summary>
    public class SnackbarService : ISnackbarService
    {
        private SnackbarPresenter _presenter;

        public void SetSnackbarPresenter(SnackbarPresenter contentPresenter) => _presenter = contentPresenter;

        /// <summary>
        /// The icon is accepted but never shown, unlike WPF-UI's snackbar, which draws it beside
        /// the title.
        /// </summary>
        public void Show(string title, string message, ControlAppearance appearance = ControlAppearance.Secondary,
            IconElement icon = null, TimeSpan timeout = default)
        {
            _presenter?.Dispatcher.Invoke(() => _presenter.Show(title, message, appearance, timeout));
        }
    }

    public interface IContentDialogService
    {
        void SetDialogHost(ContentPresenter contentPresenter);
    }

    /// <summary>
    /// Only keeps the host and shows no dialogs, whereas WPF-UI's service shows content dialogs in
    /// it.
    /// </summary>
    public class ContentDialogService : IContentDialogService
    {
        public ContentPresenter DialogHost { get; private set; }

        public void SetDialogHost(ContentPresenter contentPresenter) => DialogHost = contentPresenter;
    }

    public interface INavigationService
    {
        void SetNavigationControl(INavigationView navigation);

        bool Navigate(Type pageType);
    }

    public class NavigationService : INavigationService
    {
        private INavigationView _navigation;

        public void SetNavigationControl(INavigationView navigation) => _navigation = navigation;

        public bool Navigate(Type pageType) => _navigation?.Navigate(pageType) ?? false;
    }

    public interface IThemeService
    {
    }

    public class ThemeService : IThemeService
    {
    }

    public interface ITaskBarService
    {
    }

    public class TaskBarService : ITaskBarService
    {
    }
}
