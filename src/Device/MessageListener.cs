/*
 * Records the latest value reported for each register offset: a single instance, made on first
 * request, subscribes itself to DeviceMessageBus and handles HmiMessage. Only controlRWValue
 * messages with exactly one argument that parses as an int are kept; a repeated offset overwrites
 * its earlier value, and GetItems yields the entries in ascending offset order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Device
{
    /// <summary>
    /// Keeps the latest value of every read/write register the device reports
    /// </summary>
    public class MessageListener : IHandle<HmiMessage>
    {
        private static MessageListener _instance;
        private readonly ConcurrentDictionary<int, int> mValues = new ConcurrentDictionary<int, int>();

        private MessageListener()
        {
            DeviceMessageBus.Subscribe(this);
        }

        public static MessageListener GetInstance()
        {
            // The lock makes concurrent first calls create, and so subscribe, only one instance.
            lock (typeof(MessageListener))
            {
                return _instance ?? (_instance = new MessageListener());
            }
        }

        public int Count
        {
            get { return mValues.Count; }
        }

        public IEnumerable<KeyValuePair<int, int>> GetItems()
        {
            return mValues.OrderBy(x => x.Key);
        }

        public void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "controlRWValue" || info.NumberOfArguments != 1)
                return;

            int offset;
            if (!int.TryParse(info.FirstArgument, out offset))
                return;

            mValues[offset] = info.Data.ToInt();
        }
    }
}
