using System.Net.Sockets;
using brataVia.Events;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Infrastructure;

namespace brataVia.Model
{
    /// <summary>
    /// Modules in device
    /// </summary>
    public enum Module
    {
        /// <summary>
        /// Module 1
        /// </summary>
        Module1,

        /// <summary>
        /// Module 2
        /// </summary>
        Module2,

        /// <summary>
        /// Module 3
        /// </summary>
        Module3,

        /// <summary>
        /// Module 4
        /// </summary>
        Module4,

        /// <summary>
        /// Fake module, need when user doesn't connect to device 
        /// </summary>
        None,
    }
}
