namespace ServiceApp.Models;

/// <summary>
/// Прогресс создания архива диагностических логов.
/// </summary>
public class DiagnosticsExportProgress
{
    /// <summary>
    /// Progress value reported while building the archive.
    /// </summary>
    public double Value { get; init; }

    /// <summary>
    /// Text describing the current export stage.
    /// </summary>
    public string Stage { get; init; } = string.Empty;
}
