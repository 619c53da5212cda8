// Stand-in for the controls of WPF-UI (Wpf.Ui.Controls) that the ServiceApp's XAML and code use:
// plain WPF controls with the same names and members, drawn with WPF's own templates.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Abstractions.Controls;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// Only three of WPF-UI's appearances are here; the library also has Primary, Danger, Info and
    /// others. The presenter here colours only Success and Caution, and anything else gets the
    /// neutral background.
    /// </summary>
    public enum ControlAppearance
    {
        Secondary,
        Success,
        Caution
    }

    public enum InfoBadgeSeverity
    {
        Caution,
        Critical
    }

    /// <summary>
    /// The icons the ServiceApp names; a plugin manifest naming another falls back to TapSingle24.
    /// </summary>
    public enum SymbolRegular
    {
        TapSingle24,
        Table24,
        Warning24,
        AlertUrgent24,
        CheckmarkCircle24
    }

    /// <summary>
    /// A plain Window, without the backdrop and title-bar integration that WPF-UI's FluentWindow
    /// adds.
    /// </summary>
    public class FluentWindow : Window
    {
    }

    /// <summary>
    /// Shows the window's title above the content.
    /// </summary>
    public class TitleBar : ContentControl
    {
        /// <summary>
        /// Shows only the title text, without the minimize, maximize and close buttons of WPF-UI's
        /// title bar. A Content set before Loaded is kept.
        /// </summary>
        public TitleBar()
        {
            Padding = new Thickness(12, 6, 12, 6);
            Loaded += (_, _) => Content ??= Window.GetWindow(this)?.Title;
        }
    }

    public abstract class IconElement : ContentControl
    {
    }

    /// <summary>
    /// Shows the symbol's name, as no icon font comes with the stand-in.
    /// </summary>
    public class SymbolIcon : IconElement
    {
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
            nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
            new PropertyMetadata(SymbolRegular.TapSingle24, (d, e) => ((SymbolIcon)d).Content = e.NewValue.ToString()));

        public SymbolIcon()
        {
            Content = Symbol.ToString();
        }

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }
    }

    public class InfoBadge : ContentControl
    {
        /// <summary>
        /// Severity is stored but changes nothing that is drawn, whereas WPF-UI colours the badge
        /// by it.
        /// </summary>
        public InfoBadgeSeverity Severity { get; set; }

        public string Value
        {
            get => Content as string;
            set => Content = value;
        }
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    /// <summary>
    /// A button that opens its Flyout (a context menu) below itself.
    /// </summary>
    public class DropDownButton : Button
    {
        public object Flyout { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (Flyout is ContextMenu menu)
            {
                menu.PlacementTarget = this;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
            }
        }
    }

    /// <summary>
    /// Shows one message at a time until its timeout ends.
    /// </summary>
    public class SnackbarPresenter : ContentControl
    {
        private readonly DispatcherTimer _timer = new();

        public SnackbarPresenter()
        {
            _timer.Tick += (_, _) =>
            {
                _timer.Stop();
                Content = null;
            };
        }

        internal void Show(string title, string message, ControlAppearance appearance, TimeSpan timeout)
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            Content = new Border
            {
                Child = panel,
                Background = appearance switch
                {
                    ControlAppearance.Success => Brushes.Honeydew,
                    ControlAppearance.Caution => Brushes.LemonChiffon,
                    _ => Brushes.WhiteSmoke
                }
            };
            _timer.Stop();
            _timer.Interval = timeout > TimeSpan.Zero ? timeout : TimeSpan.FromSeconds(2);
            _timer.Start();
        }
    }

    public class NavigatedEventArgs : EventArgs
    {
        public NavigatedEventArgs(object page) => Page = page;

        public object Page { get; }
    }

    public interface INavigationView
    {
        bool Navigate(Type pageType);
    }

    public interface INavigationWindow
    {
        INavigationView GetNavigation();
        bool Navigate(Type pageType);
        void SetServiceProvider(IServiceProvider serviceProvider);
        void SetPageService(INavigationViewPageProvider navigationViewPageProvider);
        void ShowWindow();
        void CloseWindow();
    }

    /// <summary>
    /// A menu item of the NavigationView; choosing it opens its TargetPageType.
    /// </summary>
    public class NavigationViewItem : ListBoxItem
    {
        public IconElement Icon { get; set; }
        public InfoBadge InfoBadge { get; set; }
        public Type TargetPageType { get; set; }
    }

    /// <summary>
    /// The menu items (and the footer items below them) in a pane on the left, the current page on
    /// the right. Pages come from the page provider and are told of navigation through
    /// INavigationAware, on the page or on its view model.
    /// </summary>
    public class NavigationView : ContentControl, INavigationView
    {
        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
            nameof(IsPaneOpen), typeof(bool), typeof(NavigationView), new PropertyMetadata(true));

        public static readonly DependencyProperty MenuItemsSourceProperty = DependencyProperty.Register(
            nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView),
            new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty FooterMenuItemsSourceProperty = DependencyProperty.Register(
            nameof(FooterMenuItemsSource), typeof(IEnumerable), typeof(NavigationView),
            new PropertyMetadata(null, OnItemsSourceChanged));

        private readonly ListBox _pane = new() { MinWidth = 200 };
        private readonly ContentPresenter _page = new();
        private INavigationViewPageProvider _pageProvider;

        public event EventHandler<NavigatedEventArgs> Navigated;

        public NavigationView()
        {
            var root = new DockPanel();
            DockPanel.SetDock(_pane, Dock.Left);
            root.Children.Add(_pane);
            root.Children.Add(_page);
            Content = root;
            _pane.SelectionChanged += (_, _) =>
            {
                if (_pane.SelectedItem is NavigationViewItem { TargetPageType: { } pageType })
                    Navigate(pageType);
            };
        }

        /// <summary>
        /// Stored only: the pane stays shown whatever this holds, while in WPF-UI it opens and
        /// collapses the pane.
        /// </summary>
        public bool IsPaneOpen
        {
            get => (bool)GetValue(IsPaneOpenProperty);
            set => SetValue(IsPaneOpenProperty, value);
        }

        public IEnumerable MenuItemsSource
        {
            get => (IEnumerable)GetValue(MenuItemsSourceProperty);
            set => SetValue(MenuItemsSourceProperty, value);
        }

        public IEnumerable FooterMenuItemsSource
        {
            get => (IEnumerable)GetValue(FooterMenuItemsSourceProperty);
            set => SetValue(FooterMenuItemsSourceProperty, value);
        }

        public void SetPageProviderService(INavigationViewPageProvider pageProvider) => _pageProvider = pageProvider;

        public bool Navigate(Type pageType)
        {
            var page = _pageProvider?.GetPage(pageType);
            if (page == null)
                return false;

            NotifyNavigation(_page.Content, from: true);
            _page.Content = page;
            NotifyNavigation(page, from: false);
            Navigated?.Invoke(this, new NavigatedEventArgs(page));
            return true;
        }

        private static void NotifyNavigation(object page, bool from)
        {
            foreach (var target in new[] { page, (page as INavigableView<object>)?.ViewModel })
            {
                if (target is INavigationAware aware)
                    _ = from ? aware.OnNavigatedFromAsync() : aware.OnNavigatedToAsync();
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (NavigationView)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= view.OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += view.OnItemsChanged;
            view.FillPane();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => FillPane();

        private void FillPane()
        {
            _pane.Items.Clear();
            foreach (var source in new[] { MenuItemsSource, FooterMenuItemsSource })
            {
                foreach (var item in source ?? Array.Empty<object>())
                    _pane.Items.Add(item);
            }
        }
    }
}
