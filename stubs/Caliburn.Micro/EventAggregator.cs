// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IEventAggregator
    {
        void Subscribe(object instance);
        void Unsubscribe(object instance);
        void Publish(object message);
    }

    /// <summary>
    /// Hands each message to every live subscriber that handles its type; subscribers are held weakly.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> mSubscribers = new List<WeakReference>();

        public void Subscribe(object instance)
        {
            lock (mSubscribers)
            {
                if (mSubscribers.Any(x => x.Target == instance))
                    return;

                mSubscribers.Add(new WeakReference(instance));
            }
        }

        public void Unsubscribe(object instance)
        {
            lock (mSubscribers)
            {
                mSubscribers.RemoveAll(x => x.Target == instance || !x.IsAlive);
            }
        }

        /// <summary>
        /// Delivers the message on the UI thread, to the subscribers that are there when it is delivered.
        /// </summary>
        public void Publish(object message)
        {
            Execute.BeginOnUIThread(() =>
            {
                object[] subscribers;
                lock (mSubscribers)
                {
                    mSubscribers.RemoveAll(x => !x.IsAlive);
                    subscribers = mSubscribers.Select(x => x.Target).Where(x => x != null).ToArray();
                }

                foreach (var subscriber in subscribers)
                {
                    var handlers = subscriber.GetType().GetInterfaces()
                        .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandle<>)
                                    && x.GetGenericArguments()[0].IsInstanceOfType(message));

                    foreach (var handler in handlers)
                        handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                }
            });
        }
    }
}
