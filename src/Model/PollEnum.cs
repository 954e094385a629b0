using System.Net.Sockets;
using brataVia.Device;
using brataVia.Events;

namespace brataVia.Model
{
    /// <summary>
    /// The state poling to device
    /// </summary>
    public enum PollEnum
    {
        /// <summary>
        /// Skip current command, try to send next command
        /// </summary>
        Skip,

        /// <summary>
        /// Execute current command
        /// </summary>
        Execute,

        /// <summary>
        /// Stop poll
        /// </summary>
        Close,
    }
}
