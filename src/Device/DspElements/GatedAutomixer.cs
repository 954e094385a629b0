/*
 * Builds a gated automixer's per-channel DSP variables and binds each one to its offset and mode
 * in the configuration for the given device path. The constructor records the path and channel
 * count, then creates one Channel per index. Each Channel allocates blank bypass, open and
 * priority variables, which are then looked up by name straight away. The module-level variables
 * are created afterwards and left blank: zero offsets and null modes.
 */
using System.Linq;
using brataVia.Development;

namespace brataVia.Device.DspElements
{
    public class GatedAutomixer : Common
    {
        public GatedAutomixer(string devicePath, int channelCount)
        {
            // DevicePath must be set before CreateChannels, which passes it to every lookup.
            DevicePath = devicePath;
            ChannelCount = channelCount;

            CreateChannels();
            Initialize();
        }

        public DspVariable DspGainStep { get; private set; }
        public DspVariable DspGateDepth { get; private set; }
        public DspVariable DspGateHoldTime { get; private set; }
        public DspVariable DspLastMicOn { get; private set; }
        public DspVariable DspMasterOn { get; private set; }
        public DspVariable DspMaxOpen { get; private set; }
        public DspVariable DspMicResponseTime { get; private set; }
        public DspVariable DspMicThreshold { get; private set; }
        public DspVariable DspMicThresholdSquared { get; private set; }
        public DspVariable DspNoise { get; private set; }
        public DspVariable DspNoiseGain { get; private set; }
        public DspVariable DspNom { get; private set; }
        public DspVariable DspNomGainInd { get; private set; }
        public DspVariable DspPeakTimeConstant { get; private set; }
        public DspVariable DspRamp { get; private set; }
        public string DevicePath { get; private set; }
        public int ChannelCount { get; private set; }
        public Channel[] Channels { get; private set; }

        private void Initialize()
        {
            DspGainStep = new DspVariable();
            DspGateDepth = new DspVariable();
            DspGateHoldTime = new DspVariable();
            DspLastMicOn = new DspVariable();
            DspMasterOn = new DspVariable();
            DspMaxOpen = new DspVariable();
            DspMicResponseTime = new DspVariable();
            DspMicThreshold = new DspVariable();
            DspMicThresholdSquared = new DspVariable();
            DspNoise = new DspVariable();
            DspNoiseGain = new DspVariable();
            DspNom = new DspVariable();
            DspNomGainInd = new DspVariable();
            DspPeakTimeConstant = new DspVariable();
            DspRamp = new DspVariable();
        }

        private void CreateChannels()
        {
            // A count of zero leaves an empty array; a negative count throws here.
            Channels = new Channel[ChannelCount];

            foreach (var ii in Enumerable.Range(0, ChannelCount))
            {
                // The Channel constructor creates its variables, so they exist before Initialize
                // fills them.
                var channel = Channels[ii] = new Channel(ii);

                // Indexes are zero-based but coefficient names are one-based: channel 0 looks up
                // dsp_bypass_1, dsp_open_1 and dsp_priority_1.
                var channelIndex = ii + 1;
                Initialize(channel.DspBypass, "dsp_bypass_{0}", channelIndex);
                Initialize(channel.DspOpen, "dsp_open_{0}", channelIndex);
                Initialize(channel.DspPriority, "dsp_priority_{0}", channelIndex);
            }
        }

        private void Initialize(DspVariable variable, string format, int index)
        {
            var coefficient = string.Format(format, index);
            // Fills Offset and Mode through the shared Cruncher; a name missing from the
            // configuration makes the lookup fail.
            variable.Initialize(DevicePath, coefficient);
        }

        public class Channel
        {
            public Channel(int index)
            {
                Index = index;

                Initailize();
            }

            public int Index { get; private set; }
            public DspVariable DspBypass { get; private set; }
            public DspVariable DspOpen { get; private set; }
            public DspVariable DspPriority { get; private set; }

            private void Initailize()
            {
                DspBypass = new DspVariable();
                DspOpen = new DspVariable();
                DspPriority = new DspVariable();
            }
        }
    }
}
