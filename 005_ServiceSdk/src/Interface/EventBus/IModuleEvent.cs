/*
 * Common contract for event-bus messages: each one exposes an AssemblyId string.
 */
namespace Service.Sdk.Interface.EventBus;

public interface IModuleEvent
{
    string AssemblyId { get; }
}
