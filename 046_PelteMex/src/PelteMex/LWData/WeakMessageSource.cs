using System;
using System.Collections.Generic;

namespace PelteMex.LWData
{
  /// <summary>
  /// A message channel that holds its subscribers weakly, so subscribing keeps no handler alive.
  /// Handlers that have been collected are dropped when the next message goes out.
  /// </summary>
  public class WeakMessageSource<TMessage>
  {
    private readonly List<WeakReference<IWeakMessageHandler<TMessage>>> _handlers = new List<WeakReference<IWeakMessageHandler<TMessage>>>();

    public void Subscribe(IWeakMessageHandler<TMessage> handler)
    {
      lock (_handlers)
        _handlers.Add(new WeakReference<IWeakMessageHandler<TMessage>>(handler));
    }

    /// <summary>
    /// Handlers are called in the order they subscribed.
    /// </summary>
    public void Publish(TMessage message)
    {
      var live = new List<IWeakMessageHandler<TMessage>>();
      lock (_handlers)
      {
        _handlers.RemoveAll(reference => !reference.TryGetTarget(out _));
        foreach (var reference in _handlers)
        {
          if (reference.TryGetTarget(out var handler))
            live.Add(handler);
        }
      }

      foreach (var handler in live)
        handler.Handle(message);
    }
  }
}
