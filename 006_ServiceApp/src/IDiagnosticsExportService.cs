/*
 * Declares an asynchronous contract for exporting diagnostics. One call checks whether logs exist
 * for a date. Two export calls report progress, ask a callback to approve an oversized export
 * given a size as a long, and can optionally open the output folder.
 */
using ServiceApp.Models;

public interface IDiagnosticsExportService
{
    Task<bool> HasLogsForDateAsync(DateTime date, CancellationToken cancellationToken = default);

    Task<DiagnosticsExportResult> ExportLogsAsync(
        DateTime date,
        IProgress<DiagnosticsExportProgress> progress,
        Func<long, Task<bool>> confirmOverSizeAsync,
        bool isNeedToOpenFolder,
        CancellationToken cancellationToken = default);

    Task<DiagnosticsExportResult> ExportFullDiagnosticsAsync(
        IProgress<DiagnosticsExportProgress> progress,
        Func<long, Task<bool>> confirmOverSizeAsync,
        bool isNeedToOpenFolder,
        CancellationToken cancellationToken = default);
}
