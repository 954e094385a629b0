/*
 * Holds a mixer block's device path, its input and output counts, and two DspVariable properties
 * created in Initialize. Unlike the gain and meter elements, these variables are not bound to the
 * device path through DspVariable.Initialize here.
 */
using brataVia.Development;

namespace brataVia.Device.DspElements
{
    public class MatrixMixer : Common
    {
        public MatrixMixer(string devicePath, int inputCount, int outputCount)
        {
            DevicePath = devicePath;
            InputCount = inputCount;
            OutputCount = outputCount;

            Initialize();
        }

        public string DevicePath { get; private set; }
        public int InputCount { get; private set; }
        public int OutputCount { get; private set; }

        public DspVariable HoldCount { get; private set; }
        public DspVariable Ramp { get; private set; }

        private void Initialize()
        {
            HoldCount = new DspVariable();
            Ramp = new DspVariable();

            CreateOutputClips();
            CreateCrosspoints();
        }

        private void CreateOutputClips()
        {
        }

        private void CreateCrosspoints()
        {
        }
    }
}
