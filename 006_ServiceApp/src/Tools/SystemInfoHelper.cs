using Microsoft.Win32;

namespace ServiceApp.Tools;

/// <summary>
/// Static facts about the machine for the metrics.
/// </summary>
public static class SystemInfoHelper
{
    /// <summary>
    /// The processor's name as Windows records it; empty when it cannot be read.
    /// </summary>
    public static string GetCpuName()
    {
        try
        {
            return (Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0",
                "ProcessorNameString", null) as string)?.Trim() ?? string.Empty;
        }
        catch (Exception ex)
        {
            App.Logger.Error("Не удалось получить название процессора", ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// Physical memory in GB, with the fraction.
    /// </summary>
    public static double GetTotalRamGb() =>
        GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024 * 1024);
}
