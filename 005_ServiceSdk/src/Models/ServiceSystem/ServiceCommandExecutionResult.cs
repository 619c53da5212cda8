/*
 * Flattens a detailed command outcome into one result object.
 */
namespace Service.Sdk.Models.ServiceSystem;

public sealed class ServiceCommandExecutionResult
{
    public bool Success { get; set; }
    public int? ExitCode { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public string Output { get; set; } = string.Empty;
    public long DurationMs { get; set; }

    /// <summary>
    /// The error text prefers the explicit error; if that is null or whitespace, task.Error is
    /// used, and otherwise empty text. For example, error " " with task.Error "boom" gives "boom",
    /// and a null task gives a null ExitCode and an empty Output.
    /// </summary>
    public static ServiceCommandExecutionResult FromDetailed(
        bool success,
        ServiceTaskInfo? task,
        string? error,
        long durationMs) =>
        new()
        {
            Success = success,
            ExitCode = task?.ExitCode,
            ErrorMessage = string.IsNullOrWhiteSpace(error) ? task?.Error ?? string.Empty : error!,
            Output = task?.Output ?? string.Empty,
            DurationMs = durationMs
        };
}
