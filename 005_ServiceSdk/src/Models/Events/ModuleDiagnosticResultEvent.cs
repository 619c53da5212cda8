/*
 * Carries a DiagnosticResult for a ReqId and an AssemblyId. Its constructor takes assemblyId
 * first, while ModuleDiagnosticEvent takes reqId first.
 */
using Service.Sdk.Interface.EventBus;

namespace Service.Sdk.Models.Events;

public class ModuleDiagnosticResultEvent(string assemblyId, string reqId, DiagnosticResult diagnosticResult) : IModuleEvent
{
    public string ReqId { get; set; } = reqId;
    
    public DiagnosticResult DiagnosticResult { get; set; } = diagnosticResult;
    
    public string AssemblyId { get; set; } = assemblyId;
}
