/*
 * Resolves the IEventAggregator through IoC on every call and forwards subscribe, unsubscribe and
 * publish to it, so IoC must be set up before any use.
 */
using Caliburn.Micro;

namespace brataVia.Infrastructure
{
    public class DeviceMessageBus
    {
        public static void Subscribe(object subscriber)
        {
            IoC.Get<IEventAggregator>().Subscribe(subscriber);
        }

        public static void Unsubscribe(object subscriber)
        {
            IoC.Get<IEventAggregator>().Unsubscribe(subscriber);
        }

        public static void Send(object message)
        {
            IoC.Get<IEventAggregator>().Publish(message);
        }
    }
}
