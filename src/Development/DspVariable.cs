/*
 * Holds one DSP coefficient's offset, access mode and value. Initialize fills offset and mode by
 * looking up a device path and coefficient name in the shared Cruncher configuration, then returns
 * the same object.
 */
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Development
{
    public class DspVariable
    {
        public int Offset { get; set; }
        public string Mode { get; set; }
        public int Value { get; set; }
    }

    public static class VariableEx
    {
        public static DspVariable Initialize(this DspVariable value, string pathToDevice, string coefficientName)
        {
            var cruncher = Cruncher.GetInstance();
            // GetOffsetFor returns text, which is converted here; Value is left as it was.
            value.Offset = cruncher.GetOffsetFor(pathToDevice, coefficientName).ToInt();
            value.Mode = cruncher.GetModeFor(pathToDevice, coefficientName);

            return value;
        }
    }
}
