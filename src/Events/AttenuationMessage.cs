/*
 * Holds a module, channel, decibel level and raw integer value together as one message.
 */
using brataVia.Model;

namespace brataVia.Events
{
    public class AttenuationMessage
    {
        public virtual Module CurrentModule { get; set; }
        public virtual int Channel { get; set; }
        public virtual double Decible { get; set; }
        public virtual int RawValue { get; set; }
    }
}
