/*
 * Links one parametric EQ band's frequency, gain and bandwidth to the three DSP values a, b and g.
 * The constructor stores the channel, band and path format, gives each view property its own
 * crunch callback, maps "a", "g" and "b" to decoders, and requests a read under a path built from
 * the channel and band. Each Crunch method recomputes all three values from the current settings
 * and writes them together, because a depends on frequency, bandwidth and gain at once.
 * localBandwidth keeps the last known bandwidth so that frequency and gain changes can reuse it.
 */
using System;
using System.Threading;
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    public class ParametricDataView : DspChannelBase
    {
        public int ChannelNumber { get; private set; }
        public virtual int Band { get; private set; }
        /// <summary>
        /// Static, so it is shared by all instances and overwritten by each constructor;
        /// createPathName formats it with the channel and then the band.
        /// </summary>
        public static string PathFormat { get; private set; }
        public virtual ViewProperty<double> Bandwidth { get; private set; }
        public virtual ViewProperty<double> Gain { get; private set; }
        public virtual ViewProperty<double> Frequency { get; private set; }
        private readonly Func<int, int, string> createPathName = (x, y) => String.Format(PathFormat, x, y);
        /// <summary>
        /// Starts at 1.0 until a bandwidth is crunched or decoded, and is read by CrunchFrequency
        /// and CrunchGain. Writes go through Interlocked.Exchange so that each update is atomic.
        /// </summary>
        private double localBandwidth = 1.0;

        public ParametricDataView(int channel, int band, string pathFormat)
        {
            ChannelNumber = channel;
            PathFormat = pathFormat;
            Band = band;

            Initialize();
            SetDefaults();
            CreateDevice();
        }

        private void SetDefaults()
        {
        }

        private void Initialize()
        {
            Bandwidth = new ViewProperty<double>(CrunchBandwidth);
            Gain = new ViewProperty<double>(CrunchGain);
            Frequency = new ViewProperty<double>(CrunchFrequency);
        }

        private void CreateDevice()
        {
            CreateActionMap();
            Cruncher cruncher = Cruncher.GetInstance();
            String[] names = {"b", "g", "a", "clip"};
            ExecuteReadRequest(cruncher, createPathName(ChannelNumber, Band), names);
        }

        private void CreateActionMap()
        {
            ActionMap.TryAdd("a", UncrunchBandwidth);
            ActionMap.TryAdd("g", UncrunchGain);
            ActionMap.TryAdd("b", UncrunchFrequency);
        }

        /// <summary>
        /// Always writes a, b and g, in that order.
        /// </summary>
        private void CrunchParametric(int a, int b, int g)
        {
            WriteDspCommand("a", a, "rw");
            WriteDspCommand("b", b, "rw");
            WriteDspCommand("g", g, "rw");
        }

        /// <summary>
        /// A frequency change also rewrites a and g. The bandwidth encoding takes the frequency and
        /// gain as inputs, and localBandwidth supplies the bandwidth. The scale arguments 31, 31
        /// and 29 match those used by the decoders.
        /// </summary>
        private void CrunchFrequency()
        {
            Cruncher cruncher = Cruncher.GetInstance();
            double value = Frequency.Value;
            int a = CruncherEx.ToCobraNet(cruncher.ParametricBandwidthToCobraNet(value, localBandwidth, Gain.Value),
                31);
            int b = CruncherEx.ToCobraNet(cruncher.ParametricFrequencyToCobraNet(value), 31);
            int g = CruncherEx.ToCobraNet(cruncher.DecibleToVoltage(Gain.Value), 29);
            CrunchParametric(a, b, g);
        }

        /// <summary>
        /// A gain change also re-encodes a, because the bandwidth coefficient depends on gain as
        /// well as on frequency and bandwidth.
        /// </summary>
        private void CrunchGain()
        {
            Cruncher cruncher = Cruncher.GetInstance();
            double value = Gain.Value;
            int g = CruncherEx.ToCobraNet(cruncher.DecibleToVoltage(value), 29);
            int a =
                CruncherEx.ToCobraNet(
                    cruncher.ParametricBandwidthToCobraNet(Frequency.Value, localBandwidth, value), 31);
            int b = CruncherEx.ToCobraNet(cruncher.ParametricFrequencyToCobraNet(Frequency.Value), 31);
            CrunchParametric(a, b, g);
        }

        /// <summary>
        /// Encodes a from the new Bandwidth.Value, then stores that value in localBandwidth only
        /// after the write, so later frequency and gain changes reuse it.
        /// </summary>
        private void CrunchBandwidth()
        {
            Cruncher cruncher = Cruncher.GetInstance();
            double value = Bandwidth.Value;
            int a =
                CruncherEx.ToCobraNet(cruncher.ParametricBandwidthToCobraNet(Frequency.Value, value, Gain.Value), 31);
            int b = CruncherEx.ToCobraNet(cruncher.ParametricFrequencyToCobraNet(Frequency.Value), 31);
            int g = CruncherEx.ToCobraNet(cruncher.DecibleToVoltage(Gain.Value), 29);
            CrunchParametric(a, b, g);
            Interlocked.Exchange(ref localBandwidth, Bandwidth.Value);
        }

        /// <summary>
        /// Decodes b with scale 31, the same value CrunchFrequency uses when encoding.
        /// </summary>
        private void UncrunchFrequency(int value)
        {
            Frequency.UpdateValue =
                Cruncher.GetInstance().ParametricFrequencyFromCobraNet(CruncherEx.FromCobraNet(value, 31));
        }

        /// <summary>
        /// Decodes g with scale 29, then converts the voltage to decibels.
        /// </summary>
        private void UncrunchGain(int value)
        {
            Gain.UpdateValue = Cruncher.GetInstance().VoltageToDecible(CruncherEx.FromCobraNet(value, 29));
        }

        /// <summary>
        /// Decoding a uses whatever Frequency.Value and Gain.Value hold at that moment, so the
        /// bandwidth shown depends on b and g having already been decoded. The result is also
        /// stored in localBandwidth for later crunches.
        /// </summary>
        private void UncrunchBandwidth(int value)
        {
            Bandwidth.UpdateValue = Cruncher.GetInstance().ParametricBandWidthFromCobraNet(Frequency.Value,
                CruncherEx.FromCobraNet(value, 31), Gain.Value);
            Interlocked.Exchange(ref localBandwidth, Bandwidth.Value);
        }

        public override void StatusRead()
        {
        }
    }
}
