/*
 * Receives bus events either through the untyped EventReceived event or through a typed handler
 * registered with SubscribeWithLast.
 */
using Service.Sdk.Models.Events;

namespace Service.Sdk.Interface.EventBus;

public interface IModuleEventSubscriber
{
    event EventHandler<IModuleEvent>? EventReceived;
    
    void SubscribeWithLast<TEvent>(EventHandler<TEvent> handler) where TEvent : IModuleEvent;
}
