/*
 * Reply to a service request, with a single Task or a Tasks list and optional Metrics; Tasks
 * starts as an empty list.
 */
namespace Service.Sdk.Models.ServiceSystem;

public sealed class ServiceResponse
{
    public bool Success { get; set; }
    public int? ExitCode { get; set; }
    public string Error { get; set; } = string.Empty;
    public ServiceTaskInfo? Task { get; set; }
    public List<ServiceTaskInfo> Tasks { get; set; } = new();
    public ServiceMetrics? Metrics { get; set; }
}
