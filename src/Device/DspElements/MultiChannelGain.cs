/*
 * Builds a gain block with a fixed number of channels, each holding a clip variable and a gain
 * variable bound to one device path. The constructor stores the path and count before it calls
 * CreateChannels, because CreateChannels reads both to size the array and to name each variable.
 * Variable names use 1-based numbering, while Channel.Index stays 0-based.
 */
using brataVia.Development;
using System;
using System.Linq;

namespace brataVia.Device.DspElements
{
    public class MultiChannelGain : Common
    {
        public MultiChannelGain(string devicePath, int channelCount)
        {
            DevicePath = devicePath;
            ChannelCount = channelCount;
            CreateChannels();
        }

        public Channel[] Channels { get; private set; }

        public int ChannelCount { get; private set; }

        public string DevicePath { get; private set; }

        private void CreateChannels()
        {
            // A channel count of zero gives an empty array, and a negative count throws when the
            // array is created.
            Channels = new Channel[ChannelCount];
            foreach (var index in Enumerable.Range(0, ChannelCount))
            {
                var channel = Channels[index] = new Channel(index);

                // Names are 1-based, so index 0 gets "channel_clip_1" and "g_1", and index 2 gets
                // "channel_clip_3" and "g_3".
                var ordinal = index + 1;

                Initialize(channel.Clip, "channel_clip_{0}", ordinal);
                Initialize(channel.Gain, "g_{0}", ordinal);
            }
        }

        /// <summary>
        /// Fills the format with the ordinal and passes the resulting name, together with
        /// DevicePath, to DspVariable.Initialize.
        /// </summary>
        private void Initialize( DspVariable variable, string format, int index)
        {
            var name = string.Format(format, index);

            variable.Initialize(DevicePath, name);
        }

        public class Channel
        {
            public Channel(int index)
            {
                Index = index;
                Initialize();
                SetDefauts();
            }

            public DspVariable Clip { get; private set; }

            public DspVariable Gain { get; private set; }

            public int Index { get; private set; }

            private void Initialize()
            {
                Clip = new DspVariable();

                Gain = new DspVariable();
            }

            public void SetDefauts()
            {
            }
        }
    }
}
