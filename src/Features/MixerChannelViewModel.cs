/*
 * Holds a channel number and a fixed-size array of sends, left empty for the caller to fill slot
 * by slot.
 */
namespace brataVia.Features
{
    public class MixerChannelViewModel
    {
        public MixerChannelViewModel(int channelNumber, int sendCount)
        {
            ChannelNumber = channelNumber;
            Sends = new MixerSendViewModel[sendCount];
        }

        public int ChannelNumber { get; private set; }
        public MixerSendViewModel[] Sends { get; private set; }
    }
}
