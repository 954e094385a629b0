using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;
using Xunit;

namespace brataVia.Tests
{
    using ShellViewModel = Features.Main.ShellViewModel;

    public class ConnectTests
    {
        [Fact]
        public void ConnectShowsTheDeviceReadsItsValuesAndDisconnects()
        {
            // The shared connection is dropped first so the shell makes the connection itself.
            Rig.Connection.DisconnectFromDevice();
            Rig.Device.Set("sysDescr", "4x485x16 Monitor");
            // A known value at one coefficient, looked for below among the listener's items once
            // the connect has read it.
            Rig.Set("Input Mute", "g_5", 1234);
            var shell = new ShellViewModel(new WindowManager());
            shell.Model.IpAddress.Value = "127.0.0.1";

            shell.ChangeConnectionState();

            // Connecting reads the device's values, so this wait is longer than the default 15
            // seconds.
            Assert.True(Rig.Until(() => !shell.IsBusy, 30000));
            Assert.Equal(ConnectionStateEnum.Connected, shell.Model.DeviceConnectionState.Value);
            Assert.Equal("4x485x16 Monitor", shell.Model.SystemDescription.Value);
            Assert.Equal("Disconnect", shell.Model.ConnectionStateText.Value);
            Assert.True(shell.CanShowMainDspPage.Value);
            var configuration = Cruncher.GetInstance().CruncherGetConfigInfo();
            var readWrite = configuration.Devices.SelectMany(x => x.Coefficients).Count(x => x.Mode == "RW");
            // After connecting, the listener holds one entry for each read-write coefficient in
            // the configuration.
            Assert.Equal(readWrite, MessageListener.GetInstance().Count);
            var offset = Cruncher.GetInstance().GetOffsetFor("Input Mute", "g_5").ToInt();
            Assert.Contains(new KeyValuePair<int, int>(offset, 1234), MessageListener.GetInstance().GetItems());

            shell.ChangeConnectionState();

            Assert.True(Rig.Until(() => !shell.IsBusy));
            Assert.Equal(ConnectionStateEnum.Disconnected, shell.Model.DeviceConnectionState.Value);
            Assert.Equal("Disconnected from the device.", shell.Model.SystemDescription.Value);
            Assert.Equal("Connect", shell.Model.ConnectionStateText.Value);
            Assert.False(Rig.Connection.IsConnected);
            Assert.True(Rig.Until(() => Rig.Device.Received.LastOrDefault() == "7"));
        }

        [Fact]
        public void AnAddressWhereNothingListensStaysDisconnected()
        {
            Rig.Connection.DisconnectFromDevice();
            var shell = new ShellViewModel(new WindowManager());
            // Nothing listens at this address, so the connect fails and the system page stays
            // unavailable.
            shell.Model.IpAddress.Value = "127.0.0.2";

            shell.ChangeConnectionState();

            Assert.True(Rig.Until(() => !shell.IsBusy));
            Assert.Equal("Unable to connect to the device.", shell.Model.SystemDescription.Value);
            Assert.Equal(ConnectionStateEnum.Disconnected, shell.Model.DeviceConnectionState.Value);
            Assert.False(shell.CanShowSystemPage.Value);
        }

        [Fact]
        public void RecordsSplitAcrossReadsOrGluedTogetherAndAuxRecordsAreAllPublished()
        {
            var seen = new Recorder();
            Rig.Events.Subscribe(seen);

            using (var peer = new Peer())
            {
                var first = Record("rs485Address", "96");
                var second = Record("controlRWValue 7", "-42");
                // Cuts the 53-character first record after 30 characters, inside its argument
                // fields. The pause lets that part arrive as a read of its own. The rest then
                // arrives glued to the second record and to an auxiliary record, so one test
                // covers both a split record and several records in one read.
                peer.Write(first.Substring(0, 30));
                Thread.Sleep(200);
                peer.Write(first.Substring(30) + second + "90192.168.1.20\n");

                // Waits for the records of the glued read; the record whose first argument is 7 is
                // the controlRWValue one.
                Assert.True(Rig.Until(() => seen.Aux.Count == 1 && seen.Hmi.Count(x => x.FirstArgument == "7") == 1));
            }

            var address = seen.Hmi.Single(x => x.CommandEcho == "rs485Address");
            Assert.Equal("96", address.Data);
            var register = seen.Hmi.Single(x => x.FirstArgument == "7");
            Assert.Equal("controlRWValue", register.CommandEcho);
            Assert.Equal("-42", register.Data);
            Assert.Equal(0, seen.Aux[0].Command);
            Assert.Equal("192.168.1.20", seen.Aux[0].Data);
            // Keeps the recorder reachable to the end. Caliburn.Micro's EventAggregator holds
            // handlers by weak reference, so a collected recorder would stop receiving.
            GC.KeepAlive(seen);
        }

        [Fact]
        public void CommandsGoOutOneAtATimeWithThePauseBetweenThem()
        {
            var pause = BootStrapper.GlobalPollRate;
            // Sets 300 ms between commands; the checks below accept 250 to allow for timer
            // imprecision.
            BootStrapper.SetWaitTime(300);
            try
            {
                using (var peer = new Peer())
                {
                    var watch = Stopwatch.StartNew();
                    peer.Connection.SendCommand(new SysDescCommand());
                    peer.Connection.SendCommand(new Rs485AddressCommand());
                    peer.Connection.SendCommand(new SimpleHmiSetCommand("rs485Master 1"));

                    // Each line is timed as it is read, so the gaps show the spacing between
                    // sends.
                    var lines = Enumerable.Range(0, 3).Select(x => new { Text = peer.Reader.ReadLine(), Time = watch.ElapsedMilliseconds }).ToList();

                    Assert.Equal(new[] { "10sysDescr", "10rs485Address", "11rs485Master 1" }, lines.Select(x => x.Text));
                    Assert.True(lines[1].Time - lines[0].Time >= 250);
                    Assert.True(lines[2].Time - lines[1].Time >= 250);
                }
            }
            finally
            {
                // Restored even on failure, because the wait time is global and would slow every
                // later test.
                BootStrapper.SetWaitTime(pause);
            }
        }

        [Fact]
        public void TheSocketHandsOnJustTheBytesReadAndReportsAFileSendThatFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Connects to the port the listener picked, not the device port.
            var socket = new CClientSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            byte[] received = null;
            string error = null;
            // ReceivedBytes is expected to hold just the three bytes sent, not a whole receive
            // buffer.
            socket.OnRead += s => received = socket.ReceivedBytes;
            socket.OnError += (message, s, code) => error = message;
            var file = Path.GetTempFileName();
            try
            {
                socket.Connect();
                var peer = listener.AcceptSocket();
                peer.Send(Encoding.UTF8.GetBytes("abc"));
                Assert.True(Rig.Until(() => received != null));
                Assert.Equal("abc", Encoding.UTF8.GetString(received));

                // A 32 MiB file, so its send can still be under way when the peer goes away.
                File.WriteAllBytes(file, new byte[32 * 1024 * 1024]);
                Assert.True(socket.SendFile(file));
                Rig.Pump(500);
                // A zero linger makes Close reset the connection instead of closing it gracefully,
                // so the socket's pending operation fails and OnError fires.
                peer.LingerState = new LingerOption(true, 0);
                peer.Close();
                Assert.True(Rig.Until(() => error != null));
            }
            finally
            {
                socket.Disconnect();
                listener.Stop();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Builds one incoming record: "1", the variable name padded to 24, the argument count, two
        /// arguments padded to 10 each, 50 plus the value length in three digits, a space, the
        /// value and a newline. For "rs485Address" and "96" that is 1+24+1+20+3+1+2+1 = 53
        /// characters with count 0 and empty arguments.
        /// </summary>
        private static string Record(string variable, string value)
        {
            var words = variable.Split(' ');
            var arguments = words.Skip(1).Concat(new[] { "", "" }).Take(2).Select(x => x.PadRight(10));
            return string.Format("1{0}{1}{2}{3:000} {4}\n", words[0].PadRight(24), words.Length - 1, string.Concat(arguments), 50 + value.Length, value);
        }

        /// <summary>
        /// Handlers may run on threads other than the test's, so each add is locked.
        /// </summary>
        private class Recorder : IHandle<HmiMessage>, IHandle<AuxillaryMessage>
        {
            public readonly List<HmiMessage> Hmi = new List<HmiMessage>();
            public readonly List<AuxillaryMessage> Aux = new List<AuxillaryMessage>();

            public void Handle(HmiMessage message)
            {
                lock (Hmi) Hmi.Add(message);
            }

            public void Handle(AuxillaryMessage message)
            {
                lock (Aux) Aux.Add(message);
            }
        }

        /// <summary>
        /// A bare peer on loopback that a new ConnectionManager connects to.
        /// </summary>
        private sealed class Peer : IDisposable
        {
            private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
            private readonly TcpClient mClient;

            /// <summary>
            /// AcceptTcpClient blocks until the manager's connect reaches the listener. The
            /// constructor then also waits until the manager itself reports being connected.
            /// </summary>
            public Peer()
            {
                mListener.Start();
                Connection = new ConnectionManager();
                Connection.ConnectToDevice("127.0.0.1", ((IPEndPoint)mListener.LocalEndpoint).Port);
                mClient = mListener.AcceptTcpClient();
                Reader = new StreamReader(mClient.GetStream(), Encoding.UTF8);
                Assert.True(Rig.Until(() => Connection.IsConnected));
            }

            public ConnectionManager Connection { get; private set; }

            public StreamReader Reader { get; private set; }

            public void Write(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                mClient.GetStream().Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Disconnects the manager before closing the peer's end and the listener.
            /// </summary>
            public void Dispose()
            {
                Connection.DisconnectFromDevice();
                mClient.Close();
                mListener.Stop();
            }
        }
    }
}
