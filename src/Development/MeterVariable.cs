/*
 * Plain data holder of five public fields with no logic.
 */
namespace brataVia.Development
{
    public class MeterVariable
    {
        public short FractualBits;
        public string Mode;
        public int Offset;
        public short Sign;
        public int Value;
    }
}
