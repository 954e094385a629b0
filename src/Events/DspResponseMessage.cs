/*
 * Carries one device reading as an immutable key/value pair, and Check rejects a null or empty key
 * when the message is constructed.
 */
using brataVia.Infrastructure;

namespace brataVia.Events
{
    public class DspResponseMessage
    {
        public DspResponseMessage(string key, double value)
        {
            Key = key.Check();
            Value = value;
        }

        public virtual string Key { get; private set; }

        public virtual double Value { get; private set; }
    }
}
