using System;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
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
}
