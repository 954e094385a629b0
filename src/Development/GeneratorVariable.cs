/*
 * Creates two blank DspVariable slots, Gain and Omega, at construction; their offsets stay zero
 * and their modes null until set.
 */
namespace brataVia.Development
{
    public class GeneratorVariable
    {
        public GeneratorVariable()
        {
            Initialize();
        }

        public DspVariable Gain { get; private set; }
        public DspVariable Omega { get; private set; }

        private void Initialize()
        {
            Gain = new DspVariable();
            Omega = new DspVariable();
        }
    }
}
