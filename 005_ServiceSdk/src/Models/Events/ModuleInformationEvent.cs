/*
 * Immutable snapshot of a module's name, version, log directory, settings JSON and optional update
 * time. The constructor order differs from the property order: settingsJson comes before
 * updateDateTime, which may be null.
 */
using Service.Sdk.Interface.EventBus;

namespace Service.Sdk.Models.Events;

public class ModuleInformationEvent(string assemblyId, string moduleName, string version, string logDirectoryPath,
    string settingsJson, DateTime? updateDateTime) : IModuleEvent
{
    public string AssemblyId { get; } = assemblyId;
    
    public string ModuleName { get; } = moduleName;
    
    public string Version { get; } = version;
    
    public DateTime? UpdateDateTime { get; } = updateDateTime;
    
    public string LogDirectoryPath { get; } = logDirectoryPath;
    
    public string SettingsJson { get; } = settingsJson;
}
