/*
 * Hosts the application's navigation shell. The constructor connects injected services to named
 * XAML controls, sizes the window and subscribes to pane and overlay changes. Loading then
 * attaches the snackbar presenter, syncs the breadcrumb state with the pane and registers a tray
 * icon whose menu can reopen the window or shut the application down. Closing is cancelled and
 * turned into hiding, so the process stays in the tray until that exit item runs. While an overlay
 * is visible, navigation is disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using Service.Sdk.Interface;
using ServiceApp.ViewModels.Windows;
using ServiceApp.Infrastructure;
using Wpf.Ui;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Tray;
using ServiceApp.Interfaces;

namespace ServiceApp.Views.Windows
{
    public partial class MainWindow : FluentWindow, INavigationWindow
    {
        #region Fields

        private readonly ISnackbarService _snackbarService;
        private readonly ILoggerService _loggerService;
        private readonly IOverlayService _overlayService;
        private readonly IContentDialogService _contentDialogService;

        #endregion

        public MainWindowViewModel ViewModel { get; }
        private INotifyIconService _iconService { get; set; }

        #region Constructors

        public MainWindow(
            MainWindowViewModel viewModel,
            INavigationViewPageProvider navigationViewPageProvider,
            INavigationService navigationService,
            ISnackbarService snackbarService,
            INotifyIconService notifyIconService, 
            ILoggerService loggerService,
            IOverlayService overlayService,
            IContentDialogService contentDialogService)
        {
            _iconService = notifyIconService;
            _snackbarService = snackbarService;
            _loggerService = loggerService;
            _overlayService = overlayService;
            _contentDialogService = contentDialogService;
            ViewModel = viewModel;
            DataContext = this;

            // This must run before the following calls, because RootContentDialog and
            // RootNavigation are created from the XAML here.
            InitializeComponent();

            _contentDialogService.SetDialogHost(RootContentDialog);
            AdjustWindowSizeForScreen();
            SetPageService(navigationViewPageProvider);
            navigationService.SetNavigationControl(RootNavigation);

            // Subscribe to pane state changes from NavigationView to update breadcrumb visibility
            DependencyPropertyDescriptor.FromProperty(NavigationView.IsPaneOpenProperty, typeof(NavigationView))
                .AddValueChanged(RootNavigation, OnIsPaneOpenChanged);

            // Subscribe to overlay service for routing UI updates
            _overlayService.OverlayChanged += OverlayService_OverlayChanged;

            Loaded += OnLoaded;
        }

        #endregion

        private void OverlayService_OverlayChanged(object? sender, OverlayChangedEventArgs e)
        {
            // Queues the updates on the window's dispatcher, so they run on the UI thread after
            // this handler returns, whichever thread raised the event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (RootNavigation != null)
                {
                    // Hit testing and the enabled state are both switched off while the overlay is
                    // visible and restored when it hides, which blocks pointer and keyboard use of
                    // the navigation.
                    RootNavigation.IsHitTestVisible = !e.IsVisible;
                    RootNavigation.IsEnabled = !e.IsVisible;
                }

                if (e.IsVisible)
                {
                    Focus();
                }
            }));
        }

        #region Event Handling Methods

        /// <summary>
        /// Handles the IsPaneOpen property change event of the NavigationView.
        /// </summary>
        /// <param name="sender">The NavigationView instance.</param>
        /// <param name="e">The event arguments.</param>
        private void OnIsPaneOpenChanged(object? sender, EventArgs e)
        {
            if (sender is NavigationView navigationView)
            {
                // Lets the view model update breadcrumb visibility. OnLoaded makes the same call
                // once with the initial state, because this handler runs only when the value
                // changes.
                ViewModel.ProcessPaneStateChanged(navigationView.IsPaneOpen);
            }
        }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Adjusts window size based on the available screen space.
        /// </summary>
        private void AdjustWindowSizeForScreen()
        {
            double screenWidth = SystemParameters.WorkArea.Width;   // Screen width
            double screenHeight = SystemParameters.WorkArea.Height; // Screen height

            const double minWidth = 1100;
            const double minHeight = 650; 

            // Check if the screen meets the minimum requirements
            if (screenWidth < minWidth || screenHeight < minHeight)
            {
                // When the work area is below 1100x650 in either dimension, the window takes 95%
                // of it. For example, a 1024x768 work area gives 972.8x729.6, and the minimum size
                // drops to 700x500.
                Width = screenWidth * 0.95;
                Height = screenHeight * 0.95;
                MinWidth = 700;
                MinHeight = 500;
            }
            else
            {
                // Use default dimensions
                Width = 1100;
                // On large screens the minimum equals the default size, so the window cannot be
                // shrunk below 1100x650.
                Height = 650;
                MinWidth = 1100;
                MinHeight = 650;
            }

            // Center the window
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _snackbarService.SetSnackbarPresenter(ServiceAppSnackbarPresenter);
            // Initialize breadcrumb state after the window is loaded
            ViewModel.ProcessPaneStateChanged(RootNavigation.IsPaneOpen);

            // Register tray icon after the window is loaded
            RegisterTrayIcon();
        }

        /// <summary>
        /// Registers the tray icon using notifyIconService
        /// </summary>
        private void RegisterTrayIcon()
        {
            _iconService.SetParentWindow(this);
            _iconService.TooltipText = "ServiceApp";
            _iconService.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/lanrovel.ico"));

            // Generate and assign context menu for tray icon
            var contextMenu = new System.Windows.Controls.ContextMenu();
            // Open brings back a hidden or minimized window. Exit calls Shutdown, which is the way
            // to end the application, because closing the window only hides it.
            contextMenu.Items.Add(new System.Windows.Controls.MenuItem { Header = "Открыть", Command = new RelayCommand(ShowAndActivate) });
            contextMenu.Items.Add(new System.Windows.Controls.MenuItem { Header = "Выход", Command = new RelayCommand(() => Application.Current.Shutdown()) });
            _iconService.ContextMenu = contextMenu;

            // Register the tray icon
            if (!_iconService.Register())
            {
                // A failed registration is only logged. The window keeps working, but with no tray
                // icon a hidden window cannot be reopened from the tray.
                _loggerService.Info("NotifyIconService.Register() вернул false");
            }
        }

        /// <summary>
        /// Shows and activates the main window
        /// </summary>
        private void ShowAndActivate()
        {
            // Show is needed because OnClosing hides the window. Setting Normal undoes a minimized
            // state before Activate brings the window to the front.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void RootNav_Navigated(object sender, NavigatedEventArgs e)
        {
        }

        public INavigationView GetNavigation() => RootNavigation;

        public bool Navigate(Type pageType) => RootNavigation.Navigate(pageType);

        /// <summary>
        /// Сетит ПровайдерСтраниц в NavigationView
        /// </summary>
        public void SetPageService(INavigationViewPageProvider navigationViewPageProvider) => RootNavigation.SetPageProviderService(navigationViewPageProvider);

        public void ShowWindow() => Show();

        public void CloseWindow() => Close();

        #region Cleanup

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unsubscribing stops the overlay service from holding a reference to this window or
            // calling into it after close.
            _overlayService.OverlayChanged -= OverlayService_OverlayChanged;
        }

        #endregion

        /// <summary>
        /// Cancels closing and hides the window instead.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request, including CloseWindow, is cancelled and the window is hidden.
            // The application continues until Shutdown is called, for example from the tray's Exit
            // item.
            e.Cancel = true;
            Hide();
        }

        public void SetServiceProvider(IServiceProvider serviceProvider)
        {
        }
    }
}
