namespace brataVia.Events
{
    /// <summary>
    /// Type of connection event
    /// </summary>
    public enum ConnectionEventType
    {
        /// <summary>
        /// Connection established
        /// </summary>
        Connected,

        /// <summary>
        /// Connection error
        /// </summary>
        Error,

        /// <summary>
        /// Connection closed
        /// </summary>
        Disconnected,
    }
}
