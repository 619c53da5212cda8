/*
 * Command sent through IServiceSystemManager. Each new instance gets a fresh OperationId, a GUID
 * in "N" form (32 hex digits, no hyphens), and defaults to Command, System and Cmd.
 */
namespace Service.Sdk.Models.ServiceSystem;

using System.Text.Json.Serialization;

public sealed class ServiceCommand
{
    public OperationType OperationType { get; set; } = default;
    public string OperationId { get; set; } = Guid.NewGuid().ToString("N");
    
    public string Argument { get; set; } = string.Empty;
    
    /// <summary>
    /// System.Text.Json writes and reads this property as "RunningAs".
    /// </summary>
    [JsonPropertyName("RunningAs")]
    public RunAs RunAs { get; set; } = default;
    
    public ShellType Shell { get; set; } = default;

    /// <summary>
    /// Имя процесса (например, msiexec.exe).
    /// </summary>
    public string? WaitForProcessName { get; set; }

    public bool WaitByProcessId { get; set; } = false;
}
