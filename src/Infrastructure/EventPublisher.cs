/*
 * Delivers events by their static type T to handlers registered for that type, running each
 * handler on the dispatcher of the thread that registered it. Register ties every handler to its
 * target, which must be an IPresenter, and removes the handler when that presenter raises
 * Disposed. Publish skips handlers whose owner is the publisher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace brataVia.Infrastructure
{
  public class EventPublisher
  {
    public static void Publish<T>(T eventToPublish, IPresenter publishedBy)
    {
      List<Action<object>> actions;
      lock (Subscribers)
      {
        if (!Subscribers.TryGetValue(typeof (T), out actions)) return;
        // Dispatch works on a copy taken under the lock, so handlers may register or unregister
        // while the event is being delivered.
        actions = new List<Action<object>>(actions);
      }

      foreach (var action in actions)
      {
        object owner;
        // Keeps a presenter from receiving its own event.
        if (Owners.TryGetValue(action, out owner) && owner == publishedBy) continue;
        action(eventToPublish);
      }
    }

    public static void Register<T>(Action<T> action)
    {
      lock (Subscribers)
      {
        List<Action<object>> actions;
        if (!Subscribers.TryGetValue(typeof (T), out actions))
          Subscribers[typeof (T)] = actions = new List<Action<object>>();

        var dispatcher = Dispatcher.CurrentDispatcher;

        Action<object> item = o =>
        {
          // Calls from another thread are marshalled synchronously with Invoke, so Publish waits
          // for each handler to finish.
          if (dispatcher != Dispatcher.CurrentDispatcher)
            dispatcher.Invoke(new Action(() => action((T) o)));
          else
            action((T) o);
        };

        ((IPresenter) action.Target).Disposed += () => Unregister<T>(item);
        Owners[item] = action.Target;
        actions.Add(item);
      }
    }

    private static readonly IDictionary<Type, List<Action<object>>> Subscribers =
      new ConcurrentDictionary<Type, List<Action<object>>>();

    private static readonly IDictionary<Action<object>, object> Owners =
      new ConcurrentDictionary<Action<object>, object>();

    private static void Unregister<T>(Action<object> action)
    {
      lock (Subscribers)
      {
        List<Action<object>> actions;
        if (!Subscribers.TryGetValue(typeof (T), out actions)) return;

        actions.Remove(action);
        Owners.Remove(action);
      }
    }
  }
}
