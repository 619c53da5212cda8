/*
 * Reports an Ok or Error status with an optional message; the constructor stores its moduleName
 * argument as AssemblyId.
 */
using Service.Sdk.Interface.EventBus;

namespace Service.Sdk.Models.Events;

public class ModuleStatusChangedEvent : IModuleEvent
{
    public string AssemblyId { get; }
    
    public ModuleStatusEnum Status { get; }
    
    public string? Message { get; }

    public ModuleStatusChangedEvent(string moduleName, ModuleStatusEnum status, string? message = null)
    {
        AssemblyId = moduleName;
        Status = status;
        Message = message;
    }
}
