/*
 * Builds the main window's navigation menu from the loaded plugins. It keeps each plugin entry's
 * badge in step with module status events and with whether the side pane is open. The constructor
 * adds the main plugin first, then the other plugins, then subscribes to status events and assigns
 * automation ids. Plugin entries are identified by Uid, which holds the value of the assembly's
 * GuidAttribute, and status events are matched against that same value. ProcessPaneStateChanged
 * and OnModuleEventReceived share _isPaneOpen, which chooses between a full badge text and a short
 * "!" marker.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;

using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.Extensions.DependencyInjection;


using ServiceApp.Models;
using ServiceApp.Views.Pages;

using Wpf.Ui.Controls;

namespace ServiceApp.ViewModels.Windows
{
    public partial class MainWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _applicationTitle;

        [ObservableProperty]
        private ObservableCollection<object> _menuItems;

        /// <summary>
        /// Last pane state passed to ProcessPaneStateChanged; it stays false until the first call,
        /// so Error badges created before then show "!".
        /// </summary>
        private bool _isPaneOpen;

        [ObservableProperty]
        private ObservableCollection<object> _footerMenuItems;

        [ObservableProperty]
        private ObservableCollection<MenuItem> _trayMenuItems;

        public MainWindowViewModel()
        {
            _applicationTitle = "PrivoRio ServiceApp";

            // Must exist before the two Set calls below, because both add to it.
            _menuItems = new ObservableCollection<object>();

            _footerMenuItems = new ObservableCollection<object>()
            {
                new NavigationViewItem()
                {
                    Tag = "Diagnostic",
                    Content = "Диагностика",
                    Icon = new SymbolIcon() { Symbol = SymbolRegular.Table24 },
                    TargetPageType = typeof(DefaultPage)
                }
            };

            _trayMenuItems = new ObservableCollection<MenuItem>()
            {
                new MenuItem
                {
                    Header = "Home",
                    Tag = "tray_home"
                }
            };

            // The main plugin is added first so it heads the menu; the next call skips it through
            // IsMainPage.
            SetMainPluginNavigationViewItem();
            SetNavigationViewItemsByPlugins();

            // Module status events go to OnModuleEventReceived, which moves itself onto the UI
            // thread when called from another thread.
            Service.Sdk.ModuleContext.EventSubscriber.SubscribeWithLast<Service.Sdk.Models.Events.ModuleStatusChangedEvent>(OnModuleEventReceived);

            // Each navigation item gets an automation id built from its Tag; for example, Tag
            // "Diagnostic" gives "Btn_LeftMenu_Diagnostic".
            foreach (var item in MenuItems)
            {
                if (item is NavigationViewItem navItem)
                    AutomationProperties.SetAutomationId(navItem, $"Btn_LeftMenu_{navItem.Tag}");
            }
            foreach (var item in FooterMenuItems)
            {
                if (item is NavigationViewItem navItem)
                    AutomationProperties.SetAutomationId(navItem, $"Btn_LeftMenu_{navItem.Tag}");
            }
        }

        /// <summary>
        /// Only MenuItems are updated, and footer items are left alone. Caution and Critical badges
        /// show their full text when the pane is open and "!" when it is collapsed, and badges of
        /// other severities keep their value.
        /// </summary>
        public void ProcessPaneStateChanged(bool isPaneOpen)
        {
            _isPaneOpen = isPaneOpen;

            foreach (var item in MenuItems)
            {
                if (item is not NavigationViewItem menuItem || menuItem.InfoBadge == null)
                    continue;

                switch (menuItem.InfoBadge.Severity)
                {
                    case InfoBadgeSeverity.Caution:
                        menuItem.InfoBadge.Value = isPaneOpen ? "Не запущен" : "!";
                        break;
                    case InfoBadgeSeverity.Critical:
                        menuItem.InfoBadge.Value = isPaneOpen ? "Ошибка" : "!";
                        break;
                }
            }
        }

        /// <summary>
        /// Добавляет пункты меню для плагинов
        /// </summary>
        private void SetNavigationViewItemsByPlugins(bool ignoreMainPage = false)
        {
            foreach (PluginAssemblyData plugin in App.Plugins)
            {
                // From the constructor the main plugin is skipped because
                // SetMainPluginNavigationViewItem already added it. With ignoreMainPage true it is
                // considered, but the Uid check below stops a second copy.
                if (!ignoreMainPage && plugin.IsMainPage)
                    continue;

                var pguid = plugin.Assembly?.GetCustomAttributes(typeof(GuidAttribute), false)
                           .Cast<GuidAttribute>().FirstOrDefault();

                // Null when the assembly is missing or has no GuidAttribute; two such plugins share
                // a null Uid, so only the first of them is added.
                var assemblyId = pguid?.Value;

                // Deduplicates by assembly GUID, so a rescan after an install adds only plugins
                // not yet in the menu.
                if (MenuItems.Any(i => i is NavigationViewItem item && item.Uid == assemblyId))
                    continue;

                var navViewItem = new NavigationViewItem()
                {
                    Content = plugin.PageName,
                    Tag = plugin.EntryTypeName,
                    Uid = assemblyId,
                    Icon = new SymbolIcon() { Symbol = plugin.PageIcon },
                    TargetPageType = plugin.PageType
                };

                // Must run before the item is added, so an inactive plugin appears already greyed
                // out and badged.
                ShowInactivePluginStatus(plugin, navViewItem);

                MenuItems.Add(navViewItem);
            }
        }

        /// <summary>
        /// Выделяет основной плагин
        /// </summary>
        private void SetMainPluginNavigationViewItem()
        {
            // Only the first plugin flagged IsMainPage gets this entry; when no plugin has the
            // flag, nothing is added.
            var mainPlugin = App.Plugins.FirstOrDefault(p => p.IsMainPage);

            if (mainPlugin != null)
            {
                var navItem = new NavigationViewItem()
                {
                    Content = mainPlugin.PageName,
                    Uid = mainPlugin.Assembly.GetCustomAttributes(typeof(GuidAttribute), false)
                           .Cast<GuidAttribute>().FirstOrDefault()?.Value,
                    Icon = new SymbolIcon() { Symbol = mainPlugin.PageIcon },
                    TargetPageType = mainPlugin.PageType,
                    Tag = mainPlugin.EntryTypeName
                };

                ShowInactivePluginStatus(mainPlugin, navItem);

                MenuItems.Add(navItem);
            }
        }

        /// <summary>
        /// Обработчик событий плагинов
        /// Меняет состояние изображения модуля
        /// </summary>
        private void OnModuleEventReceived(object sender, Service.Sdk.Models.Events.ModuleStatusChangedEvent statusEvent)
        {
            // Invoke blocks the calling thread until this handler has run again on the UI thread,
            // since MenuItems and the badges are UI objects.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () => OnModuleEventReceived(sender, statusEvent));
                return;
            }

            // The event's AssemblyId is compared with the Uid taken from the plugin assembly's
            // GuidAttribute.
            var targetNavItem = MenuItems.FirstOrDefault(x => x is NavigationViewItem item && item.Uid == statusEvent.AssemblyId) as NavigationViewItem;

            if (targetNavItem is null)
            {
                // For a module with no menu entry, only an "Installed" message triggers a rescan
                // of App.Plugins; any other event for it is dropped.
                if (statusEvent.Message == "Installed")
                    SetNavigationViewItemsByPlugins(ignoreMainPage: true);

                return;
            }

            switch (statusEvent.Status)
            {
                case Service.Sdk.Models.Events.ModuleStatusEnum.Ok:
                    // Clearing the badge also removes a Caution badge set by
                    // ShowInactivePluginStatus.
                    targetNavItem.InfoBadge = null;
                    break;
                case Service.Sdk.Models.Events.ModuleStatusEnum.Error:

                    targetNavItem.InfoBadge = new InfoBadge()
                    {
                        Severity = InfoBadgeSeverity.Critical,
                        Value = _isPaneOpen ? "Ошибка" : "!",
                        FontSize = 12,
                        FontWeight = FontWeight.FromOpenTypeWeight(600),
                    };

                    break;
                // Any other status leaves the entry's current badge unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// В случае если есть неактивные плагины, показываем об этом во вкладке
        /// </summary>
        private void ShowInactivePluginStatus(PluginAssemblyData plugin, NavigationViewItem navItem)
        {
            // Launched plugins keep the default appearance and get no badge.
            if (plugin.IsLaunched)
                return;

            navItem.IsEnabled = false;
            navItem.Foreground = new SolidColorBrush(Colors.Gray);

            if (navItem.Icon != null)
                navItem.Icon.Foreground = new SolidColorBrush(Colors.Gray);

            // Starts with the full text whatever the pane state; ProcessPaneStateChanged switches
            // it to "!" on the next pane change.
            navItem.InfoBadge = new InfoBadge()
            {
                Severity = InfoBadgeSeverity.Caution,
                Value = "Не запущен",
                FontSize = 12,
                FontWeight = FontWeight.FromOpenTypeWeight(600),
            };
        }
    }
}
