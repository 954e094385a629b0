/*
 * Groups ten DspVariable properties under one object. The constructor creates them once through
 * Initialize, and the private setters keep them fixed afterwards.
 */
namespace brataVia.Development
{
    public class FilterVariable
    {
        public FilterVariable()
        {
            Initialize();
        }

        public DspVariable A1 { get; private set; }
        public DspVariable A2 { get; private set; }
        public DspVariable B1 { get; private set; }
        public DspVariable B2 { get; private set; }
        public DspVariable C1 { get; private set; }
        public DspVariable C2 { get; private set; }
        public DspVariable Clip { get; private set; }
        public DspVariable HoldCount { get; private set; }
        public DspVariable K { get; private set; }
        public DspVariable Ramp { get; private set; }

        /// <summary>
        /// Each property gets its own instance, so none share state. Nothing here binds them to a
        /// device path or a name.
        /// </summary>
        private void Initialize()
        {
            A1 = new DspVariable();
            A2 = new DspVariable();
            B1 = new DspVariable();
            B2 = new DspVariable();
            C1 = new DspVariable();
            C2 = new DspVariable();
            Clip = new DspVariable();
            HoldCount = new DspVariable();
            K = new DspVariable();
            Ramp = new DspVariable();
        }
    }
}
