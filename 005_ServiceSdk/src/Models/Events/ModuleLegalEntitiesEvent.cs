/*
 * Publishes the legal-entity identifiers for the module named by AssemblyId, as a read-only list.
 */
using Service.Sdk.Interface.EventBus;
using Service.Sdk.Models.LegalEntity;

namespace Service.Sdk.Models.Events;

public class ModuleLegalEntitiesEvent(string assemblyId, IReadOnlyList<LegalEntityIdentifier> identifiers) : IModuleEvent
{
    public string AssemblyId { get; } = assemblyId;
    
    public IReadOnlyList<LegalEntityIdentifier> Identifiers { get; } = identifiers;
}
