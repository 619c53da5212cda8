/*
 * Publishes a typed IModuleEvent to the module event bus.
 */
using Service.Sdk.Models.Events;

namespace Service.Sdk.Interface.EventBus;

public interface IModuleEventPublisher
{
    void Publish<TEvent>(TEvent @event) where TEvent : IModuleEvent;
}
