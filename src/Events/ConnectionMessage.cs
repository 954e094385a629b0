/*
 * Event payload pairing a connection event type with a text message.
 */
namespace brataVia.Events
{
    public class ConnectionMessage
    {
        public virtual ConnectionEventType ConnectionEvent { get; set; }
        public virtual string EventMessage { get; set; }
    }
}
