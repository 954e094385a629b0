namespace brataVia.Model
{
    /// <summary>
    /// Class contains state of device connection
    /// </summary>
    public enum ConnectionStateEnum
    {
        /// <summary>
        /// Program connect to device
        /// </summary>
        Connected,

        /// <summary>
        /// Program doesn't connect to device
        /// </summary>
        Disconnected,
    }
}
