/*
 * Counts of tasks per state, matching six of the TaskStatus members; TimedOut has no counter.
 */
namespace Service.Sdk.Models.ServiceSystem;

public sealed class ServiceMetrics
{
    public int Pending { get; set; }
    public int Running { get; set; }
    public int Succeeded { get; set; }
    public int Failed { get; set; }
    public int Canceled { get; set; }
    public int Delivered { get; set; }
}
