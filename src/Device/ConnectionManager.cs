/*
 * Keeps one TCP socket to the device. It turns incoming text into messages on the DeviceMessageBus
 * and queues outgoing commands on the TaskDispatcher. ConnectToDevice wires the socket's connect,
 * disconnect and error events to ConnectionMessage posts, and wires its read event to Receive.
 * Receive buffers the text and cuts it into newline-ended records for Publish. SendCommand only
 * queues work, and the queued action looks up the current socket when it runs.
 * DisconnectFromDevice clears the shared socket field first, so commands still queued afterwards
 * find null and are dropped.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Device.Responses;
using brataVia.Events;
using brataVia.Infrastructure;

namespace brataVia.Device
{
    /// <summary>
    /// Provides connection management methods for interaction with DSP device
    /// </summary>
    public interface IConnectionManager
    {
        #region Methods

            /// <summary>
            /// Connects to device safe.
            /// </summary>
            /// <param name="host">Adress.</param>
            /// <param name="port">The port.</param>
        void ConnectToDevice(String host, Int32 port);

            /// <summary>
            /// Disconnects from device.
            /// </summary>
        void DisconnectFromDevice();

            /// <summary>
            /// Sends the command.
            /// </summary>
            /// <param name="commandToSend">The command to send.</param>
        void SendCommand(IDeviceCommand commandToSend);

        #endregion

        #region Properties

            /// <summary>
            /// Gets a value indicating whether this instance return is connect has now.
            /// </summary>
        bool IsConnected { get; }
        #endregion
    }

    /// <summary>
    /// Talks to the device over TCP: sends the commands one at a time and publishes what it answers
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Serializes Receive, so appends to mReceived and the record splitting never interleave.
        /// </summary>
        private readonly object mLock = new object();
        private CClientSocket mSocket;
        /// <summary>
        /// Holds any text after the last newline until the rest of that record arrives.
        /// </summary>
        private string mReceived = string.Empty;

        static ConnectionManager()
        {
            // Runs once for the type before first use, so the dispatcher is started before any
            // SendCommand queues work.
            TaskDispatcher.GetInstance().Start();
        }

        public void ConnectToDevice(String host, Int32 port)
        {
            var socket = new CClientSocket(host, port);
            socket.OnConnect += s => SendConnectionMessage(ConnectionEventType.Connected, "Connected to the device.");
            socket.OnDisconnect += s => SendConnectionMessage(ConnectionEventType.Disconnected, "Disconnected from the device.");
            socket.OnError += (message, s, code) => SendConnectionMessage(ConnectionEventType.Error, message);
            socket.OnRead += s => Receive(socket.ReceivedText);

            // Drops a partial record left from an earlier connection before the new socket can
            // raise reads.
            mReceived = string.Empty;
            mSocket = socket;
            socket.Connect();
        }

        public void DisconnectFromDevice()
        {
            var socket = mSocket;
            // Cleared before the disconnect command is sent, so any queued SendCommand action that
            // runs later sees null and skips.
            mSocket = null;
            if (socket == null)
                return;

            socket.SendBytes(new DisconnectCommand().CommandData.ToArray());
            socket.Disconnect();
        }

        public void SendCommand(IDeviceCommand commandToSend)
        {
            TaskDispatcher.AddActionTask(() =>
            {
                // Taken when the action runs, not when it was queued, so it follows reconnects and
                // disconnects.
                var socket = mSocket;
                if (socket == null)
                    return;

                socket.SendBytes(commandToSend.CommandData.ToArray());
                // Holds the dispatcher action for GlobalPollRate after each send, spacing commands
                // apart.
                Thread.Sleep(BootStrapper.GlobalPollRate);
            });
        }

        public bool IsConnected
        {
            get
            {
                var socket = mSocket;
                return socket != null && socket.Connected;
            }
        }

        private void Receive(string text)
        {
            lock (mLock)
            {
                // NUL characters are stripped before splitting. For example, the buffer "12\n9"
                // publishes "12" and keeps "9" for the next read.
                mReceived += text.Replace("\0", string.Empty);

                int end;
                while ((end = mReceived.IndexOf('\n')) >= 0)
                {
                    var record = mReceived.Substring(0, end);
                    mReceived = mReceived.Substring(end + 1);
                    Publish(record);
                }
            }
        }

        private static void Publish(string record)
        {
            // A record starting with "1" builds an HmiResponse. A record starting with "9" becomes
            // an AuxillaryMessage whose Command is the digit value of the second character, so
            // "93abc" gives Command 3 and Data "abc". Any other record is dropped.
            if (record.StartsWith("1"))
                new HmiResponse(new ResponseData { RawData = record });
            else if (record.StartsWith("9"))
                DeviceMessageBus.Send(new AuxillaryMessage { Command = record[1] - '0', Data = record.Substring(2) });
        }

        private static void SendConnectionMessage(ConnectionEventType connectionEvent, string message)
        {
            DeviceMessageBus.Send(new ConnectionMessage { ConnectionEvent = connectionEvent, EventMessage = message });
        }
    }
}
