namespace brataVia.Device.DspElements
{
    /// <summary>
    /// Parameters of compressor
    /// </summary>
    public enum CompressorParameter
    {
        /// <summary>
        /// Bypass parameter
        /// </summary>
        Bypass,

        /// <summary>
        /// Release parameter
        /// </summary>
        Release,

        /// <summary>
        /// Attack parameter
        /// </summary>
        Attack,

        /// <summary>
        /// Ratio parameter
        /// </summary>
        Ratio,

        /// <summary>
        /// Threshold parameter
        /// </summary>
        Threshold,
    }

    /// <summary>
    /// Parameters of filter
    /// </summary>
    public enum FilterParameter
    {
        /// <summary>
        /// High pass filter
        /// </summary>
        HighPass,

        /// <summary>
        /// Low pass filter
        /// </summary>
        LowPass,
    }

    /// <summary>
    /// Parameters of parametric element
    /// </summary>
    public enum ParametricParameter
    {
        /// <summary>
        /// Bandwidth parameter
        /// </summary>
        Bandwidth,

        /// <summary>
        /// Frequency parameter
        /// </summary>
        Frequency,

        /// <summary>
        /// Gain parameter
        /// </summary>
        Gain,
    }

    /// <summary>
    /// Target of preset sending
    /// </summary>
    public enum PresetSendType
    {
        /// <summary>
        /// Send preset to socket
        /// </summary>
        SendToSocket,

        /// <summary>
        /// Send preset to file
        /// </summary>
        SendToFile,
    }
}
