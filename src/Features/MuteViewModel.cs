/*
 * A mute switch for one channel that writes to a fixed DSP offset. Update, given to MuteState as
 * its callback, sends a gain of -100 when muted and 0 when unmuted, converted by the Cruncher into
 * the device's integer form. UpdateMuteState reverses that conversion to set the state from a
 * device value.
 */
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    public class MuteViewModel : DspChannelBase
    {
        public MuteViewModel(string channelName, int offset)
        {
            ChannelName = channelName;
            Offset = offset;
            Initialize();
        }

        public int Offset { get; private set; }

        public string ChannelName { get; private set; }

        public ViewProperty<bool> MuteState { get; private set; }

        private void Initialize()
        {
            MuteState = new ViewProperty<bool>(Update);
        }

        private void Update()
        {
            var value = MuteState.Value == true ? -100.00 : 0.00;

            var cruncher = Cruncher.GetInstance().GainCruncher(value);

            WriteDspCommand(Offset, cruncher);
        }

        public void UpdateMuteState(int value)
        {
            var gain = Cruncher.GetInstance().GainUncruncher(value);

            // Any uncrunched gain at or below -100 counts as muted, so -100 or -120 mute and -99.5
            // unmutes.
            MuteState.UpdateValue = gain <= -100 ? true : false;
        }

        public override void StatusRead()
        {
            
        }
    }
}
