using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Model
{
    /// <summary>
    /// Statuses that indicate trim levels condition
    /// </summary>
    public enum TriStateEnum
    {
        /// <summary>
        /// The indicator is off
        /// </summary>
        Off,

        /// <summary>
        /// The indicator is green
        /// </summary>
        Green,

        /// <summary>
        /// The indicator is yellow
        /// </summary>
        Yellow,

        /// <summary>
        /// The indicator is red
        /// </summary>
        Red,
    }
}
