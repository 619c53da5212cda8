using System.Diagnostics;
using Microsoft.Win32;
using ServiceApp.Services;

namespace ServiceApp.Tools;

/// <summary>
/// Autostart for the current user and removal of the helper service on uninstall.
/// </summary>
public static class SystemTools
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string StartupValueName = "ServiceApp";

    /// <summary>
    /// The application starts with Windows, minimized to the tray.
    /// </summary>
    public static void AddToStartup()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
            key.SetValue(StartupValueName, $"\"{Environment.ProcessPath}\" --minimized");
        }
        catch (Exception ex)
        {
            App.Logger.Error("Не удалось добавить приложение в автозапуск", ex);
        }
    }

    public static void RemoveFromStartup()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
            key?.DeleteValue(StartupValueName, throwOnMissingValue: false);
        }
        catch (Exception ex)
        {
            App.Logger.Error("Не удалось удалить приложение из автозапуска", ex);
        }
    }

    /// <summary>
    /// Stops and deletes SAControllerService in an elevated command; the uninstall goes on without
    /// waiting for it.
    /// </summary>
    public static void StartElevatedServiceCleanupHelper()
    {
        var serviceName = ServiceControllerMetricsCollector.SaControllerServiceName;
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/c sc stop {serviceName} & sc delete {serviceName}",
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            })?.Dispose();
        }
        catch (Exception ex)
        {
            App.Logger.Error("Не удалось запустить удаление службы " + serviceName, ex);
        }
    }
}
