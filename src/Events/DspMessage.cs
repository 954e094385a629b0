/*
 * Carries one DSP setting as plain data: its type, channel number, parameter name, number and
 * value.
 */
using brataVia.Device;

namespace brataVia.Events
{
    public class DspMessage
    {
        public virtual DspType DspType { get; set; }
        public virtual int ChannelNumber { get; set; }
        public virtual string Parameter { get; set; }
        public virtual int Number { get; set; }
        public virtual double Value { get; set; }
    }
}
