using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using brataVia.Device;
using brataVia.DeviceStandIn;
using brataVia.Infrastructure;
using Caliburn.Micro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brataVia.Tests
{
    /// <summary>
    /// Wires IoC as BootStrapper registers it (the real ConnectionManager and an EventAggregator)
    /// and runs the device stand-in on loopback, at the port the program connects to.
    /// </summary>
    public static class Rig
    {
        /// <summary>
        /// Shared by every test class for the whole run, so device and connection state carry over
        /// between tests, which is why tests run one at a time.
        /// </summary>
        public static readonly EventAggregator Events = new EventAggregator();
        public static readonly ConnectionManager Connection = new ConnectionManager();
        public static readonly DeviceServer Device = new DeviceServer(Constants.DevicePort);

        static Rig()
        {
            // Each page's poller (TimedActionExecutor) holds a pool thread while it waits, and Mono grows
            // its pool slowly, while the socket's completions need a free one.
            ThreadPool.SetMinThreads(64, 64);
            // View models that resolve the connection or the aggregator through IoC get these same
            // instances; any other type is built fresh on each call.
            IoC.GetInstance = (type, key) =>
                type == typeof(IConnectionManager) ? Connection
                : type == typeof(IEventAggregator) ? Events
                : Activator.CreateInstance(type);
            // Started once, before any test can use the rig.
            Device.Start();
        }

        public static void Connect()
        {
            // Execute then marshals onto this thread's dispatcher, the one Until and Pump run.
            Execute.InitializeWithDispatcher();
            // The connection stays open across tests, so only the first call connects.
            if (Connection.IsConnected)
                return;

            Connection.ConnectToDevice("127.0.0.1", Constants.DevicePort);
            Assert.True(Until(() => Connection.IsConnected));
        }

        /// <summary>
        /// The device's key of a coefficient of the configuration, e.g. "controlRWValue 12".
        /// </summary>
        public static string Register(string path, string name)
        {
            var cruncher = Cruncher.GetInstance();
            // Any mode other than "RW" is addressed as read-only.
            var mode = cruncher.GetModeFor(path, name) == "RW" ? "controlRWValue" : "controlROValue";
            return string.Format("{0} {1}", mode, cruncher.GetOffsetFor(path, name));
        }

        public static int Value(string path, string name)
        {
            return Convert.ToInt32(Device.Get(Register(path, name)));
        }

        public static void Set(string path, string name, int value)
        {
            Device.Set(Register(path, name), value.ToString());
        }

        public static int Count(string line)
        {
            return Device.Received.Count(x => x == line);
        }

        /// <summary>
        /// Runs this thread's dispatcher as the program's UI thread (what the device reports, timers, pollers)
        /// until the condition holds, for at most the timeout.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 15000)
        {
            Execute.InitializeWithDispatcher();
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is always tried at least once, and the timeout is only noticed
                // between pumps, so the wait can overrun it by up to about 50 ms.
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Pump(50);
            }
            return true;
        }

        public static void Pump(int milliseconds)
        {
            var frame = new DispatcherFrame();
            // One-shot timer: the tick stops itself and ends the nested frame, so PushFrame
            // returns after about the interval, having run whatever the dispatcher had queued
            // meanwhile.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                frame.Continue = false;
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }
    }
}
