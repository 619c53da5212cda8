using System;
using ServiceApp.Interfaces;
using System.Diagnostics;

namespace ServiceApp.Services.Diagnostics;

/// <summary>
/// Сбор сведений о системе через вызов команды systeminfo.exe.
/// </summary>
public class SystemInfoProvider : ISystemInfoProvider
{
    /// <summary>
    /// Возвращает сведения об ОС, процессоре и памяти либо null в случае ошибки.
    /// </summary>
    public string? GetSystemInfo()
    {
        // Any failure to start or read the process yields null instead of an exception.
        try
        {
            using Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c systeminfo",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            process.Start();
            // Output is read to the end before waiting, so a full stdout pipe cannot block the
            // child while we wait on it.
            string outputs = process.StandardOutput.ReadToEnd();
            // The wait result is ignored, so whatever output was read is returned even if the
            // process has not exited within 30 seconds.
            process.WaitForExit(TimeSpan.FromSeconds(30));
            return outputs;
        }
        catch
        {
            // Если получить данные не удалось, тогда просто пропускаем.
        }

        return null;
    }
}
