/*
 * Metric payload carrying computer and legal-person ids that renders itself as JSON.
 */
namespace Service.Sdk.Interface;

public interface IMetrics
{
    public Guid ComputerId { get; set; }
    
    public Guid LegalPersonId { get; set; }
    
    string GetJson();
}
