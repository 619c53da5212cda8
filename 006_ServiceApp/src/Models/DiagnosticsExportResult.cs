/*
 * Describes how a diagnostics export ended. Kind gives the outcome, and each static factory fills
 * only the fields that outcome uses: Success sets ZipPath, NoLogsFound and Failed set Message, and
 * Cancelled and SizeRejected set neither. Callers should switch on Kind before reading the
 * nullable fields.
 */
namespace ServiceApp.Models;

/// <summary>
/// Результат экспорта диагностики.
/// </summary>
public class DiagnosticsExportResult
{
    /// <summary>
    /// Set by every factory. ZipPath and Message stay null unless the matching factory assigns
    /// them.
    /// </summary>
    public DiagnosticsExportResultKind Kind { get; init; }

    public string? ZipPath { get; init; }

    public string? Message { get; init; }

    public static DiagnosticsExportResult Success(string zipPath)
    {
        return new DiagnosticsExportResult
        {
            Kind = DiagnosticsExportResultKind.Success,
            ZipPath = zipPath
        };
    }

    public static DiagnosticsExportResult NoLogsFound(string message)
    {
        return new DiagnosticsExportResult
        {
            Kind = DiagnosticsExportResultKind.NoLogsFound,
            Message = message
        };
    }

    public static DiagnosticsExportResult Cancelled()
    {
        return new DiagnosticsExportResult
        {
            Kind = DiagnosticsExportResultKind.Cancelled
        };
    }

    public static DiagnosticsExportResult Failed(string message)
    {
        return new DiagnosticsExportResult
        {
            Kind = DiagnosticsExportResultKind.Failed,
            Message = message
        };
    }

    public static DiagnosticsExportResult SizeRejected()
    {
        return new DiagnosticsExportResult
        {
            Kind = DiagnosticsExportResultKind.SizeRejected
        };
    }
}
