/*
 * A WPF view model that lists the checked software and dynamic modules, runs one action at a time
 * on a chosen item, and exports diagnostics archives. Every software action goes through
 * RunActionAsync, which marks the item busy, turns an exception into a failed SoftwareResponse,
 * shows a notification and then reloads both lists through Refresh. Exports go through
 * ExportAsync, which builds the archive on a thread-pool thread and shows its progress in the
 * overlay. When an archive is oversized, ConfirmOverSizeAsync asks the user on the dispatcher
 * whether to keep it. Module information events are stored as PluginData in the plugins data
 * service, and OpenLogFolder later looks them up by assembly id.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Service.Sdk.Interface;
using Service.Sdk.Models.Events;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using Wpf.Ui;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Controls;

namespace ServiceApp.ViewModels.Pages
{
    /// <summary>
    /// The diagnostics page: the software check centre and its actions, the module catalogue, the
    /// logs of a chosen day and the full diagnostics report.
    /// </summary>
    public partial class DefaultPageViewModel : ObservableObject, INavigationAware
    {
        private readonly ISoftwareCenter _softwareCenter;
        private readonly IDynamicModuleProvider _dynamicModuleProvider;
        private readonly ISoftwareNotifyService _softwareNotifyService;
        private readonly IDiagnosticsExportService _diagnosticsExportService;
        private readonly IPluginsDataService _pluginsDataService;
        private readonly IOverlayService _overlayService;
        private readonly ISnackbarService _snackbarService;
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// The log calendar offers the last 30 days; the page moves the range on each opening.
        /// </summary>
        [ObservableProperty]
        private DateTime _minDateLogCalendar = DateTime.Today.AddDays(-30);

        [ObservableProperty]
        private DateTime _maxDateLogCalendar = DateTime.Today;

        /// <summary>
        /// Both collections keep the same instance for the page's lifetime; Fill refills them in
        /// place so that bindings to them keep working.
        /// </summary>
        public ObservableCollection<Software> Softwares { get; } = [];

        public ObservableCollection<Software> Modules { get; } = [];

        public DefaultPageViewModel(
            ISoftwareCenter softwareCenter,
            IDynamicModuleProvider dynamicModuleProvider,
            ISoftwareNotifyService softwareNotifyService,
            IDiagnosticsExportService diagnosticsExportService,
            IPluginsDataService pluginsDataService,
            IOverlayService overlayService,
            ISnackbarService snackbarService,
            ILoggerService loggerService)
        {
            _softwareCenter = softwareCenter;
            _dynamicModuleProvider = dynamicModuleProvider;
            _softwareNotifyService = softwareNotifyService;
            _diagnosticsExportService = diagnosticsExportService;
            _pluginsDataService = pluginsDataService;
            _overlayService = overlayService;
            _snackbarService = snackbarService;
            _loggerService = loggerService;

            // Modules report their version, settings and log folder; the page keeps them to open a
            // module's log folder.
            Service.Sdk.ModuleContext.EventSubscriber.SubscribeWithLast<ModuleInformationEvent>(OnModuleInformation);
        }

        /// <summary>
        /// Every navigation to the page runs the refresh command, so the lists are checked again
        /// each time the page is shown.
        /// </summary>
        public Task OnNavigatedToAsync() => RefreshCommand.ExecuteAsync(null);

        public Task OnNavigatedFromAsync() => Task.CompletedTask;

        /// <summary>
        /// Checks every piece of software and reads the module catalogue.
        /// </summary>
        [RelayCommand]
        private async Task Refresh()
        {
            try
            {
                // Both awaits finish before either collection is touched, so a failure in the
                // software check or in the module catalogue leaves both lists as they were.
                var softwares = await _softwareCenter.CheckAllAsync();
                var modules = await _dynamicModuleProvider.GetModulesAsync();
                // Null entries from the software centre are dropped; modules are taken as they
                // come.
                Fill(Softwares, softwares.Where(s => s != null));
                Fill(Modules, modules);
            }
            catch (Exception ex)
            {
                _loggerService.Error("Ошибка проверки программного обеспечения", ex);
                _snackbarService.Show("Не удалось проверить программное обеспечение", ex.Message,
                    ControlAppearance.Caution, null, TimeSpan.FromSeconds(4));
            }
        }

        /// <summary>
        /// A dynamic module is installed or updated through the module provider; any other software
        /// goes to the software centre by its type.
        /// </summary>
        [RelayCommand]
        private Task Install(Software software) =>
            RunActionAsync(SoftwareAction.Install, software, () => software.Type == SoftwareType.DynamicModule
                ? _dynamicModuleProvider.InstallOrUpdateAsync(software)
                : _softwareCenter.InstallAsync(software.Type));

        [RelayCommand]
        private Task Uninstall(Software software) =>
            RunActionAsync(SoftwareAction.Delete, software, () => _softwareCenter.UninstallAsync(software.Type));

        [RelayCommand]
        private Task Update(Software software) =>
            RunActionAsync(SoftwareAction.Update, software, () => _softwareCenter.UpdateAsync(software.Type));

        /// <summary>
        /// A module is launched when the application starts, so starting an installed module
        /// restarts the application.
        /// </summary>
        [RelayCommand]
        private Task Start(Software software)
        {
            // The null-conditional lets a null item fall through to RunActionAsync, which returns
            // at once, so the lambda that reads software.Type never runs.
            if (software?.Type == SoftwareType.DynamicModule)
            {
                RestartManager.RestartApplication(minimized: false);
                return Task.CompletedTask;
            }

            return RunActionAsync(SoftwareAction.Start, software, () => _softwareCenter.StartAsync(software.Type));
        }

        [RelayCommand]
        private Task Stop(Software software) =>
            RunActionAsync(SoftwareAction.Stop, software, () => _softwareCenter.StopAsync(software.Type));

        /// <summary>
        /// For software that was not found by itself: the user shows its folder, and it is checked
        /// there from now on.
        /// </summary>
        [RelayCommand]
        private async Task SelectDirectory(Software software)
        {
            var dialog = new OpenFolderDialog { Title = software.Description };
            // ShowDialog returns a nullable bool, and only true counts; closing or cancelling the
            // dialog changes nothing.
            if (dialog.ShowDialog() != true)
                return;

            _softwareCenter.SetCustomDirectory(software.Type, dialog.FolderName);
            // Refresh is awaited directly so the software is checked again in the chosen folder
            // right away.
            await Refresh();
        }

        [RelayCommand]
        private void OpenLogFolder(Software software)
        {
            // A log folder can be opened only for an item whose plugin data has an assembly id
            // known to the plugins data service and whose folder exists on disk; otherwise a
            // caution names the item.
            var assemblyId = software?.PluginData?.AssemblyId;
            if (assemblyId != null && _pluginsDataService.TryGetPluginData(assemblyId, out var plugin) &&
                Directory.Exists(plugin.LogDirectoryPath))
            {
                // With shell execution the folder path opens in the shell rather than being
                // started as a program.
                Process.Start(new ProcessStartInfo { FileName = plugin.LogDirectoryPath, UseShellExecute = true });
                return;
            }

            _snackbarService.Show("Папка логов модуля не найдена", software?.Name ?? string.Empty,
                ControlAppearance.Caution, null, TimeSpan.FromSeconds(4));
        }

        [RelayCommand]
        private async Task CollectLogs(DateTime date)
        {
            // This check runs before the overlay appears, so a day without logs gets a short
            // message instead of an export attempt.
            if (!await _diagnosticsExportService.HasLogsForDateAsync(date))
            {
                _snackbarService.Show("Сбор логов", $"Логи за {date:dd.MM.yyyy} не найдены.",
                    ControlAppearance.Caution, null, TimeSpan.FromSeconds(4));
                return;
            }

            await ExportAsync(progress =>
                _diagnosticsExportService.ExportLogsAsync(date, progress, ConfirmOverSizeAsync, true));
        }

        [RelayCommand]
        private Task CollectFullDiagnostics() =>
            ExportAsync(progress =>
                _diagnosticsExportService.ExportFullDiagnosticsAsync(progress, ConfirmOverSizeAsync, true));

        private async Task RunActionAsync(SoftwareAction action, Software software, Func<Task<SoftwareResponse>> run)
        {
            if (software == null)
                return;

            // IsProcessing is reset in finally, so the item is never left busy, even when run
            // throws.
            software.IsProcessing = true;
            SoftwareResponse response;
            try
            {
                response = await run();
            }
            catch (Exception ex)
            {
                _loggerService.Error($"Ошибка действия {action} для {software.Name}", ex);
                // A thrown exception becomes an unsuccessful response carrying its message, so
                // failures take the same notification path as results.
                response = new SoftwareResponse(false, ex.Message);
            }
            finally
            {
                software.IsProcessing = false;
            }

            // The notification comes after the busy flag is cleared; the refresh then replaces the
            // items in both lists.
            _softwareNotifyService.ShowNotify(action, software, response);
            await Refresh();
        }

        /// <summary>
        /// The archive is built off the UI thread while the overlay shows its stage.
        /// </summary>
        private async Task ExportAsync(Func<IProgress<DiagnosticsExportProgress>, Task<DiagnosticsExportResult>> export)
        {
            // The Progress instance is created on the UI thread and captures its context, so
            // reports from the background export reach the overlay on that thread; P0 shows a
            // Value of 0.45 as 45 percent.
            var progress = new Progress<DiagnosticsExportProgress>(p => _overlayService.Show($"{p.Stage} ({p.Value:P0})"));
            _overlayService.Show("Сбор диагностики...");
            DiagnosticsExportResult result;
            try
            {
                // Task.Run keeps the archive work off the dispatcher; the overlay is hidden in
                // finally even when the export throws, and the exception then goes on to the
                // command.
                result = await Task.Run(() => export(progress));
            }
            finally
            {
                _overlayService.Hide();
            }

            // A result kind not listed here shows no message.
            switch (result.Kind)
            {
                case DiagnosticsExportResultKind.Success:
                    _snackbarService.Show("Диагностика собрана", result.ZipPath, ControlAppearance.Success, null,
                        TimeSpan.FromSeconds(4));
                    break;
                case DiagnosticsExportResultKind.SizeRejected:
                    _snackbarService.Show("Архив не сохранён", "Размер архива превышает 300 МБ.",
                        ControlAppearance.Caution, null, TimeSpan.FromSeconds(4));
                    break;
                case DiagnosticsExportResultKind.NoLogsFound:
                case DiagnosticsExportResultKind.Failed:
                    _snackbarService.Show("Не удалось собрать диагностику", result.Message, ControlAppearance.Caution,
                        null, TimeSpan.FromSeconds(4));
                    break;
            }
        }

        /// <summary>
        /// The export calls this from a thread-pool thread, so the box is shown through the
        /// dispatcher, and the task is true only for Yes. The size is in bytes and integer division
        /// truncates: 314572801 bytes / 1048576 gives 300 МБ.
        /// </summary>
        private static Task<bool> ConfirmOverSizeAsync(long size) =>
            Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(
                $"Размер архива {size / (1024 * 1024)} МБ превышает 300 МБ. Сохранить архив?",
                "Сбор диагностики", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes).Task;

        private void OnModuleInformation(object sender, ModuleInformationEvent e)
        {
            // UpdateDateTime becomes day.month.year hours:minutes text, or null when the event has
            // no date.
            var plugin = new PluginData
            {
                AssemblyId = e.AssemblyId,
                Name = e.ModuleName,
                Version = e.Version,
                UpdateDateTime = e.UpdateDateTime?.ToString("dd.MM.yyyy HH:mm"),
                LogDirectoryPath = e.LogDirectoryPath
            };
            // Settings that fail to load are logged, but the plugin is still stored with its other
            // data.
            try
            {
                plugin.LoadSettingsFromJson(e.SettingsJson);
            }
            catch (Exception ex)
            {
                _loggerService.Error($"Некорректные настройки модуля {e.ModuleName}", ex);
            }

            // A later event for the same module goes through AddOrUpdatePluginData again.
            _pluginsDataService.AddOrUpdatePluginData(plugin);
        }

        private static void Fill(ObservableCollection<Software> target, IEnumerable<Software> items)
        {
            // Clearing raises a single reset, and each item then raises its own add notification.
            target.Clear();
            foreach (var item in items)
                target.Add(item);
        }
    }
}
