using System.Diagnostics;
using System.Collections.Generic;
using System;
using System.Windows;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Менеджер перезапуска приложения ServiceApp.
/// </summary>
public static class RestartManager
{
    /// <summary>
    /// Перезапуск приложения с опциональными аргументами.
    /// </summary>
    /// <param name="minimized">Свернуть приложение на панель задач в результирующем окне.</param>
    public static void RestartApplication(bool minimized = true)
    {
        App.Logger.Info("Перезапуск приложения ServiceApp...");

        // Получаем имя текущего исполняемого файла
        string exeName = Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;

        if (string.IsNullOrEmpty(exeName))
        {
            App.Logger.Info("Не удалось определить путь до исполняемого файла ServiceApp для перезапуска приложения");
            return;
        }

        try
        {
            // Формируем аргументы для запуска: если свёрнуто – добавляем флаг --minimized
            var arguments = new List<string>();
            if (minimized)
                arguments.Add("--minimized");

            string argString = string.Join(" ", arguments);

            // The new process starts before this one shuts down, so both run briefly at the same
            // time.
            Process.Start(exeName, argString);

            // Завершаем работу текущего приложения
            if (App.Current != null)
            {
                // Shutdown is queued on the dispatcher so it runs on the UI thread and the current
                // call returns first.
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    App.Current.Shutdown();
                }));
            }
            else
            {
                // Without a WPF application object there is no dispatcher to shut down, so the
                // process ends directly.
                Environment.Exit(0);
            }
        }
        catch (Exception ex)
        {
            App.Logger.Error("Ошибка при попытке перезапуска ServiceApp", ex);
        }
    }
}
