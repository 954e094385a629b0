using System;
using System.Collections.Generic;

namespace brataVia.Device.Commands
{
    /// <summary>
    /// Command that can be sent to DSP device
    /// </summary>
    public interface IDeviceCommand
    {
        /// <summary>
        /// Gets the command data.
        /// </summary>
        IEnumerable<Byte> CommandData { get; }

        /// <summary>
        /// Gets the echo of command.
        /// </summary>
        String Echo { get; }
    }
}
