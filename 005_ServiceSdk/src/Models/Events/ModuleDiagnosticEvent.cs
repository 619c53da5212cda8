/*
 * Immutable diagnostic event naming a ReqId and an AssemblyId; ModuleDiagnosticResultEvent carries
 * a matching ReqId.
 */
using Service.Sdk.Interface.EventBus;

namespace Service.Sdk.Models.Events;

public class ModuleDiagnosticEvent(string reqId, string assemblyId) : IModuleEvent
{
    public string ReqId { get; } = reqId;

    public string AssemblyId { get; } = assemblyId;
}
