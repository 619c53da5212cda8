using System;
using System.Windows;
using ServiceApp.Models;
using ServiceApp.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;
using System.Windows.Controls;
using System.Windows.Automation;

// NOTE: MVVM Warnings. For anyone using MVVM. You shouldn't edit viewmodel from code-behind, just dont.

namespace ServiceApp.Views.Pages;

public partial class DefaultPage : Page, INavigableView<DefaultPageViewModel>
{
    public DefaultPageViewModel ViewModel { get; }

    /// <summary>
    /// The page is its own DataContext, which is why the calendar binds to
    /// ViewModel.MinDateLogCalendar.
    /// </summary>
    public DefaultPage(DefaultPageViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        
        InitializeComponent();

        Loaded += OnPageLoaded;
    }

    /// <summary>
    /// Обработчик загрузки страницы. Подписывает пункт полной диагностики на обработчик щелчка.
    /// </summary>
    private void OnPageLoaded(object sender, RoutedEventArgs e)
    {
        // Отписываемся от события, чтобы не выполнять повторно
        Loaded -= OnPageLoaded;

        // Второй элемент (индекс 1) - "Собрать полную диагностику"
        if (DiagContextMenu?.Items.Count > 1 && DiagContextMenu.Items[1] is MenuItem fullDiagMenuItem)
        {
            // The second menu item is wired in code at first load; if the menu order changes, the
            // index check no longer matches and full diagnostics stops reacting.
            fullDiagMenuItem.Click += MenuItem_FullDiagnostics_Click;
        }
    }

    #region UI Automation Event Handlers (программное добавление AutomationId)
    // Кастомизировать стили/шаблоны для объекта "Развертывания", смысла нет

    /// <summary>
    /// Обработчик загрузки Expander. Добавляет AutomationId для ToggleButton после создания визуального дерева.
    /// </summary>
    private void Expander_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Expander expander)
        {
            var toggleButton = FindVisualChild<System.Windows.Controls.Primitives.ToggleButton>(expander);
            if (toggleButton != null)
            {
                // The toggle button exists only after the template is applied, so the id is set on
                // Loaded; expanders with no Tag get an id ending in an empty suffix.
                AutomationProperties.SetAutomationId(toggleButton, $"Section_Diagnostic_{expander.Tag}");
            }
        }
    }

    /// <summary>
    /// Обработчик загрузки SymbolIcon. Добавляет AutomationId для статусной иконки.
    /// </summary>
    private void SymbolIcon_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Wpf.Ui.Controls.SymbolIcon symbolIcon && symbolIcon.DataContext is Software software)
        {
            // Icons for items with equal status share the same AutomationId.
            AutomationProperties.SetAutomationId(symbolIcon, $"SubSectionStatus_{software.Status}");
        }
    }

    #endregion

    #region Calendar Event Handlers

    /// <summary>
    /// Обработчик выбора даты в календаре логов.
    /// </summary>
    private void LogsCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
        {
            if (e.OriginalSource is System.Windows.Controls.Calendar calendar)
            {
                // Only the first added date is used; a multi-date selection passes just one.
                ViewModel.CollectLogsCommand.Execute(e.AddedItems[0]);

                // Закрываем Popup и сбрасываем выделение
                CalendarPopup.IsOpen = false;
                e.AddedItems.Clear();
                // Clearing the selection lets the same date be picked again next time, since an
                // unchanged selection raises no event.
                calendar.SelectedDates.Clear();
            }
        }
    }

    #endregion

    #region MenuItem Event Handlers

    private void MenuItem_CollectLogs_Click(object sender, RoutedEventArgs e)
    {
        // Ищем календарь по имени, так как он не в VisualTree DropDownButton, что не устраивает DI 
        CalendarPopup.PlacementTarget = DiagButton;
        CalendarPopup.IsOpen = true;
    }

    private void MenuItem_FullDiagnostics_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.CollectFullDiagnosticsCommand.Execute(null);
    }

    private void CalendarPopup_OnOpened(object sender, EventArgs e)
    {
        DateTime today = DateTime.Today;
        // The range is recomputed each time the popup opens, so it follows the current day, e.g.
        // opened on the 31st it allows the 1st through the 31st.
        ViewModel.MinDateLogCalendar = today.AddDays(-30);
        ViewModel.MaxDateLogCalendar = today;
    }
    #endregion
}
