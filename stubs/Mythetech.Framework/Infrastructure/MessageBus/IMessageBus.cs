// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
namespace Mythetech.Framework.Infrastructure.MessageBus;

/// <summary>In-process publish/subscribe bus: a published message reaches every consumer of its type.</summary>
public interface IMessageBus
{
    Task PublishAsync<T>(T message);

    void Subscribe<T>(IConsumer<T> consumer);

    void Unsubscribe<T>(IConsumer<T> consumer);
}

public interface IConsumer<in T>
{
    Task Consume(T message);
}

public class InMemoryMessageBus : IMessageBus
{
    private readonly Dictionary<Type, List<object>> _consumers = new();
    private readonly object _lock = new();

    public async Task PublishAsync<T>(T message)
    {
        List<IConsumer<T>> targets;
        lock (_lock)
        {
            targets = _consumers.TryGetValue(typeof(T), out var list) ? list.Cast<IConsumer<T>>().ToList() : [];
        }
        foreach (var consumer in targets)
            await consumer.Consume(message);
    }

    public void Subscribe<T>(IConsumer<T> consumer)
    {
        lock (_lock)
        {
            if (!_consumers.TryGetValue(typeof(T), out var list))
                _consumers[typeof(T)] = list = [];
            if (!list.Contains(consumer))
                list.Add(consumer);
        }
    }

    public void Unsubscribe<T>(IConsumer<T> consumer)
    {
        lock (_lock)
        {
            if (_consumers.TryGetValue(typeof(T), out var list))
                list.Remove(consumer);
        }
    }
}
