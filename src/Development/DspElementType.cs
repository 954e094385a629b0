using brataVia.Infrastructure;

namespace brataVia.Development
{
    /// <summary>
    /// Contains the type of element
    /// </summary>
    public enum DspElementType
    {
        /// <summary>
        /// Ducker element
        /// </summary>
        Ducker,

        /// <summary>
        /// Compressor element
        /// </summary>
        Compressor,

        /// <summary>
        /// Mixer element
        /// </summary>
        Mixer,

        /// <summary>
        /// Router element
        /// </summary>
        Router,

        /// <summary>
        /// Parametric element
        /// </summary>
        Parametric,

        /// <summary>
        /// Sine element
        /// </summary>
        Sine,

        /// <summary>
        /// CobraNetTransmit element
        /// </summary>
        CobraNetTransmit,

        /// <summary>
        /// CobraNetReceive element
        /// </summary>
        CobraNetReceive,

        /// <summary>
        /// CobraNetStatus element
        /// </summary>
        CobraNetStatus,

        /// <summary>
        /// Rs485 element
        /// </summary>
        Rs485
    }
}
