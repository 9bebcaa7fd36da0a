// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using Microsoft.AspNetCore.Components;

namespace Mythetech.Framework.Infrastructure.MessageBus;

/// <summary>
/// A component that renders nothing and handles one message type: it subscribes itself to the bus
/// when initialised and unsubscribes when disposed.
/// </summary>
public abstract class ComponentConsumer<T> : ComponentBase, IConsumer<T>, IDisposable
{
    private readonly CancellationTokenSource _cts = new();

    [Inject]
    protected IMessageBus MessageBus { get; set; } = default!;

    protected override void OnInitialized() => MessageBus.Subscribe(this);

    protected abstract Task Consume(T message, CancellationToken cancellationToken);

    Task IConsumer<T>.Consume(T message) => InvokeAsync(() => Consume(message, _cts.Token));

    public virtual void Dispose()
    {
        MessageBus.Unsubscribe(this);
        _cts.Cancel();
        GC.SuppressFinalize(this);
    }
}
