/*
 * Lists the outcomes a diagnostics export can end with, including a size rejection.
 */
namespace ServiceApp.Models
{
    public enum DiagnosticsExportResultKind
    {
        Success,
        NoLogsFound,
        Cancelled,
        Failed,
        SizeRejected
    }
}
