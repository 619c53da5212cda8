/*
 * Contract that requests diagnostics by request id into a target directory, adding error messages
 * to the caller-supplied collection.
 */
namespace ServiceApp.Interfaces
{
    public interface IUtmDiagnosticsClient
    {
        Task RequestDiagnosticsAsync(
            string requestId,
            string targetDirectory,
            ICollection<string> errors,
            CancellationToken cancellationToken = default);
    }
}
