using System.Windows;
using Microsoft.Extensions.Hosting;
using ServiceApp.Views.Pages;
using Wpf.Ui.Controls;

namespace ServiceApp.Services;

/// <summary>
/// Opens the start page when the host starts: the main page of a launched plugin, otherwise the
/// diagnostics page. Showing the window, or keeping it in the tray, is left to App.OnStartup.
/// </summary>
public class ApplicationHostService(IServiceProvider serviceProvider) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            if (serviceProvider.GetService(typeof(INavigationWindow)) is not INavigationWindow window)
                return;

            var mainPlugin = App.Plugins.FirstOrDefault(p => p.IsMainPage && p.IsLaunched && p.PageType != null);
            window.Navigate(mainPlugin?.PageType ?? typeof(DefaultPage));
        });
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
