/*
 * Creates seven blank DspVariable slots for one parametric stage at construction, so none of the
 * properties is null. Their offsets stay zero and their modes null until something calls
 * Initialize on them.
 */
namespace brataVia.Development
{
    public class ParametricVariable
    {
        public ParametricVariable()
        {
            Initialize();
        }

        public DspVariable A { get; private set; }
        public DspVariable B { get; private set; }
        public DspVariable Clip { get; private set; }
        public DspVariable G { get; private set; }
        public DspVariable HoldCount { get; private set; }
        public DspVariable MinusOne { get; private set; }
        public DspVariable Ramp { get; private set; }

        private void Initialize()
        {
            A = new DspVariable();
            B = new DspVariable();
            Clip = new DspVariable();
            G = new DspVariable();
            HoldCount = new DspVariable();
            MinusOne = new DspVariable();
            Ramp = new DspVariable();
        }
    }
}
