namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// Named events: every handler subscribed to a name runs, in order, when the event is published.
/// </summary>
public class EventManager
{
    /// <summary>
    /// Each event name maps to its handlers in subscription order; there is no way to unsubscribe.
    /// </summary>
    private readonly Dictionary<string, List<Func<object, CancellationToken, Task>>> _handlers = new();

    public void Subscribe<TEvent>(string eventName, Func<TEvent, CancellationToken, Task> handler)
    {
        lock (_handlers)
        {
            if (!_handlers.TryGetValue(eventName, out var handlers))
                _handlers[eventName] = handlers = new();
            // The wrapper casts to TEvent, so publishing another type under the same name throws
            // InvalidCastException.
            handlers.Add((e, ct) => handler((TEvent)e, ct));
        }
    }

    public async Task PublishEvent<TEvent>(string eventName, TEvent @event, CancellationToken cancellationToken)
    {
        Func<object, CancellationToken, Task>[] handlers;
        // Handlers are copied under the lock, so subscribing during a publish affects only later
        // publishes.
        lock (_handlers)
            handlers = _handlers.GetValueOrDefault(eventName)?.ToArray() ?? [];

        // Handlers run one at a time; an exception stops the rest. An unknown name is a no-op.
        foreach (var handler in handlers)
            await handler(@event!, cancellationToken).ConfigureAwait(false);
    }

}
