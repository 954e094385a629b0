/*
 * Holds one mixer send's gain at a device offset. Gain is created with Update as its callback, and
 * Update converts the value with GainCruncher and writes it to the offset in "rw" mode. UpdateGain
 * runs the other way, turning a raw device value into a gain.
 */
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    public class MixerSendViewModel : DspChannelBase
    {
        public MixerSendViewModel(int offset)
        {
            Offset = offset;
            Initialize();
        }

        public int Offset { get; private set; }
        public ViewProperty<double> Gain { get; private set; }

        private void Initialize()
        {
            Gain = new ViewProperty<double>(Update);
        }

        public void Update()
        {
            var value = Cruncher.GetInstance().GainCruncher(Gain.Value);
            WriteDspCommand(Offset, value, "rw");
        }

        public void UpdateGain(int value)
        {
            var gain = Cruncher.GetInstance().GainUncruncher(value);
            // A raw value of 0 is shown as -100.0 rather than its converted gain.
            Gain.UpdateValue = (value == 0 ? -100.0 : gain);
        }

        public override void StatusRead()
        {
        }
    }
}
