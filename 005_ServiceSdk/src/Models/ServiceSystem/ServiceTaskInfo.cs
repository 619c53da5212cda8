/*
 * State of one operation identified by OperationId: status, exit code, captured output and error
 * text, and creation and update times in UTC.
 */
namespace Service.Sdk.Models.ServiceSystem;

public sealed class ServiceTaskInfo
{
    public string OperationId { get; set; } = string.Empty;
    public TaskStatus Status { get; set; }
    public int? ExitCode { get; set; }
    public string Output { get; set; } = string.Empty;
    public string Error { get; set; } = string.Empty;
    public DateTimeOffset CreatedAtUtc { get; set; }
    public DateTimeOffset UpdatedAtUtc { get; set; }
}
