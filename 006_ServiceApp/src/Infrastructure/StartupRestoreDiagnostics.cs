namespace ServiceApp.Infrastructure;

/// <summary>
/// Reports a plugin restore that failed before startup.
/// </summary>
public static class StartupRestoreDiagnostics
{
    public static void Report(Exception exception, Action<string, Exception> log)
    {
        var message = $"Не удалось восстановить плагины перед запуском ({exception.GetType().Name}): " +
                      $"{exception.Message}. Запуск остановлен с кодом 1.";

        // Until the host starts, the bootstrap logger only queues its messages, and this process ends
        // before it would write them, so the report also goes straight to a file in the log folder.
        try
        {
            var directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "Logs");
            Directory.CreateDirectory(directory);
            File.AppendAllText(
                Path.Combine(directory, $"StartupRestore-{DateTime.Now:yyyy-MM-dd}.log"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}{exception}{Environment.NewLine}");
        }
        catch (Exception)
        {
            // The log call below still carries the report.
        }

        log(message, exception);
    }
}
