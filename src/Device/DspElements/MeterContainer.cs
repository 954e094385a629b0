/*
 * Builds one Channel per metered channel, each holding four DspVariable meters. Every variable is
 * bound to the device path under a name made from a format and the channel's 1-based number.
 * Channel.Index keeps the 0-based array slot.
 */
using System.Linq;
using brataVia.Development;

namespace brataVia.Device.DspElements
{
    public class MeterContainer : Common
    {
        public MeterContainer(string devicePath, int channelCount)
        {
            DevicePath = devicePath;
            ChannelCount = channelCount;

            CreateChannels();
        }

        public string DevicePath { get; private set; }
        public int ChannelCount { get; private set; }

        public Channel[] Channels { get; private set; }


        private void CreateChannels()
        {
            // A ChannelCount of 0 gives an empty array, and a negative count makes this allocation
            // throw.
            Channels = new Channel[ChannelCount];

            foreach (var ii in Enumerable.Range(0, ChannelCount))
            {
                var channel = Channels[ii] = new Channel(ii);
                // Example: slot 0 binds names "ms_1", "ms_hold_1", "pk_1" and "pk_hold_1".
                var index = ii + 1;

                Initialize(channel.Level,   "ms_{0}",       index);
                Initialize(channel.LevelHold, "ms_hold_{0}",  index);
                Initialize(channel.Peak,    "pk_{0}",       index);
                Initialize(channel.PeakHold,  "pk_hold_{0}",  index);
            }
        }

        private void Initialize(DspVariable variable, string format, int index)
        {
            var name = string.Format(format, index);
            variable.Initialize(DevicePath, name);
        }

        #region -------- Channel Class --------

        public class Channel
        {
            public Channel(int index)
            {
                Index = index;
                Initialize();
            }

            public int Index { get; private set; }
            public DspVariable Level { get; private set; }
            public DspVariable LevelHold { get; private set; }
            public DspVariable Peak { get; private set; }
            public DspVariable PeakHold { get; private set; }

            private void Initialize()
            {
                Level = new DspVariable();
                LevelHold = new DspVariable();
                Peak = new DspVariable();
                PeakHold = new DspVariable();
            }
        }
        #endregion
    }
}
