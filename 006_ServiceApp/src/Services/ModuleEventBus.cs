/*
 * Passes module events between publishers and subscribers in the same process and keeps the latest
 * event for each event type and emitter. Publish stores the event, raises the global
 * EventReceived, then calls the handlers registered through SubscribeWithLast for that exact
 * generic type. SubscribeWithLast registers a handler and immediately replays the stored events,
 * so a late subscriber catches up on the current state.
 */
using Service.Sdk.Interface;
using Service.Sdk.Interface.EventBus;

namespace ServiceApp.Services;

/// <summary>
/// Класс для передачи событий между модулями
/// </summary>
public class ModuleEventBus : IModuleEventSubscriber, IModuleEventPublisher
{
    public event EventHandler<IModuleEvent>? EventReceived;

    /// <summary>
    /// Maps event type to emitter AssemblyId to the latest event. A newer event from the same
    /// emitter overwrites the older one.
    /// </summary>
    private readonly Dictionary<Type, Dictionary<string, IModuleEvent>> _lastEvents = new();
    /// <summary>
    /// Handlers are stored as Delegate and cast back to EventHandler&lt;TEvent&gt; in Publish; the
    /// cast matches because the key is typeof(TEvent).
    /// </summary>
    private readonly Dictionary<Type, List<Delegate>> _subscribersWithLast = [];

    public void Publish<TEvent>(TEvent @event) where TEvent : IModuleEvent
    {
        // The key is the static generic type, not the runtime type of the event.
        var eventType = typeof(TEvent);

        // сохраняем как последнее
        var emitterId = @event.AssemblyId;
        if (!_lastEvents.TryGetValue(eventType, out var emitterMap))
        {
            emitterMap = new Dictionary<string, IModuleEvent>();
            _lastEvents[eventType] = emitterMap;
        }
        emitterMap[emitterId] = @event;

        // вызываем глобальный подписчик
        EventReceived?.Invoke(this, @event);

        // вызываем подписчиков с поддержкой последнего события
        if (_subscribersWithLast.TryGetValue(eventType, out var list))
        {
            foreach (var item in list.Cast<EventHandler<TEvent>>())
            {
                item.Invoke(this, @event);
            }
        }
    }

    public void SubscribeWithLast<TEvent>(EventHandler<TEvent> handler) where TEvent : IModuleEvent
    {
        var eventType = typeof(TEvent);

        if (!_subscribersWithLast.TryGetValue(eventType, out var list))
        {
            list = [];
            _subscribersWithLast[eventType] = list;
        }
        list.Add(handler);

        // отправить последние события для всех эмиттеров (если были)
        if (_lastEvents.TryGetValue(eventType, out var lastMap))
        {
            // The replay runs synchronously inside SubscribeWithLast, with one call for each
            // emitter that has published this type.
            foreach (var lastEvent in lastMap.Values)
            {
                handler(this, (TEvent)lastEvent); // вызывать в цикле, если есть несколько
            }
        }
    }
}
