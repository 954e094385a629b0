/*
 * Converts between user-facing audio values and the DSP's fixed-point integers, and looks up
 * coefficient offsets and modes. The configuration is read once from the application base
 * directory. A single lazily created instance holds it, so every caller of GetInstance shares the
 * same data. Gains go from decibels to a linear ratio to 23 fractional bits. Compressor and AGC
 * time constants go through an exponential per-sample factor with 31 fractional bits. Parametric
 * frequency and bandwidth become filter terms at a fixed 48000 rate. The nested types carry AGC
 * settings in each form, and CruncherEx does the fixed-point scaling in both directions.
 */
using System;
using System.IO;
using System.Linq;
using brataVia.Development;
using brataVia.Infrastructure;

namespace brataVia.Device
{
    /// <summary>
    /// Knows where each coefficient of the DSP configuration lives and turns values into the device's fixed point numbers and back
    /// </summary>
    public class Cruncher
    {
        private const string ConfigFileName = "brataVia.dspcfg";
        private const int SampleRate = 48000;

        private static Cruncher _instance;
        private readonly DspConfigInfo mConfigInfo;

        public int C_ATTACK = 0;
        public int C_RELEASE = 1;
        public int C_THRESHOLD = 2;
        public int C_RATIO = 4;

        private Cruncher()
        {
            mConfigInfo = DspConfigReader.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName));
        }

        public static Cruncher GetInstance()
        {
            // The lock on the type object serializes creation, so concurrent first calls build one
            // instance. If reading the configuration throws, _instance stays null and the next
            // call tries again.
            lock (typeof(Cruncher))
            {
                return _instance ?? (_instance = new Cruncher());
            }
        }

        public DspConfigInfo CruncherGetConfigInfo()
        {
            return mConfigInfo;
        }

        public string GetOffsetFor(string path, string name)
        {
            return FindCoefficient(path, name).Offset;
        }

        public string GetModeFor(string path, string name)
        {
            return FindCoefficient(path, name).Mode ?? string.Empty;
        }

        private DspConfigCoefficient FindCoefficient(string path, string name)
        {
            // Searches every device whose path matches exactly and returns the first coefficient
            // whose name matches exactly, or null. GetOffsetFor and GetModeFor read members of the
            // result directly, so the path and name pair must exist. GetModeFor turns a null Mode
            // into an empty string.
            return mConfigInfo.Devices.Where(x => x.Path == path)
                              .SelectMany(x => x.Coefficients)
                              .FirstOrDefault(x => x.Name == name);
        }

        public double DecibleToVoltage(double decible)
        {
            return Math.Pow(10, decible / 20);
        }

        public double VoltageToDecible(double voltage)
        {
            return 20 * Math.Log10(voltage);
        }

        public int GainCruncher(double decible)
        {
            // -6 dB becomes 10^(-0.3) ≈ 0.5012, then × 2^23 ≈ 4204261; 0 dB gives 8388608. The
            // cast truncates. A ratio of 256 (about +48.2 dB) or more does not fit an int.
            return DecibleToVoltage(decible).ToCobraNet(23);
        }

        public double GainUncruncher(int value)
        {
            // Inverse of GainCruncher: 8388608 → 1.0 → 0 dB. Zero yields negative infinity and
            // negative inputs give NaN, from Log10.
            return VoltageToDecible(value.FromCobraNet(23));
        }

        /// <summary>
        /// Coefficients of a high or low pass: rows a, b, c, k, a column per biquad
        /// </summary>
        public double[,] Calculate(BandPassSettings settings)
        {
            var coefficients = new double[4, 2];
            // Uses the settings' own sample rate rather than the class constant. alpha and a are
            // shared by both columns.
            var omega = 2 * Math.PI * settings.Frequency / settings.SampleRate;
            var alpha = Math.Sin(omega) / (2 * settings.QFactor);
            var a = (1 - alpha) / (1 + alpha);
            // Only LowPass equal to 1 gives c = 1; any other value, including 0, gives -1.
            var c = settings.LowPass == 1 ? 1 : -1;

            coefficients[0, 0] = settings.Bypass ? 0 : a;
            coefficients[1, 0] = Math.Cos(omega);
            coefficients[2, 0] = c;
            coefficients[3, 0] = settings.Invert ? -DecibleToVoltage(settings.Gain) : DecibleToVoltage(settings.Gain);

            // The second column is filled only when MaxOrder exceeds 2. Its a term is zeroed when
            // bypassed or when Slope is 2 or less. Its k entry stays 0 in every case.
            if (settings.MaxOrder > 2)
            {
                coefficients[0, 1] = settings.Bypass || settings.Slope <= 2 ? 0 : a;
                coefficients[1, 1] = Math.Cos(omega);
                coefficients[2, 1] = c;
            }

            return coefficients;
        }

        public double ParametricFrequencyToCobraNet(double frequency)
        {
            // 1000 gives -cos(0.1309) ≈ -0.9914. The inverse below uses Acos, so frequencies from
            // 0 to 24000 round-trip.
            return -Math.Cos(2 * Math.PI * frequency / SampleRate);
        }

        public double ParametricFrequencyFromCobraNet(double b)
        {
            return Math.Acos(-b) * SampleRate / (2 * Math.PI);
        }

        public double ParametricBandwidthToCobraNet(double frequency, double bandwidth, double decible)
        {
            var omega = 2 * Math.PI * frequency / SampleRate;
            // The bandwidth becomes the ratio 2^(bw/2) - 2^(-bw/2), and t is the tangent of half
            // the resulting angle. A boost or flat gain uses (1 - t)/(1 + t). A cut uses the
            // linear gain k: -6 dB with t = 0.1 gives 0.4012/0.6012 ≈ 0.667.
            var t = Math.Tan(omega * (Math.Pow(2, bandwidth / 2) - Math.Pow(2, -bandwidth / 2)) / 2);
            var k = DecibleToVoltage(decible);

            return decible >= 0 ? (1 - t) / (1 + t) : (k - t) / (k + t);
        }

        public double ParametricBandWidthFromCobraNet(double frequency, double a, double decible)
        {
            var omega = 2 * Math.PI * frequency / SampleRate;
            // Undoes the forward step. (1 - a)/(1 + a) recovers t for a boost. For a cut, a = (k -
            // t)/(k + t) gives t = k(1 - a)/(1 + a), hence the multiply by k.
            var t = (1 - a) / (1 + a);
            if (decible < 0)
                t *= DecibleToVoltage(decible);

            // ratio equals 2^(bw/2) - 2^(-bw/2). Solving x - 1/x = ratio for x = 2^(bw/2) gives
            // the square-root form, and 2·log2(x) returns bw.
            var ratio = 2 * Math.Atan(t) / omega;
            return 2 * Math.Log(ratio / 2 + Math.Sqrt(ratio * ratio / 4 + 1)) / Math.Log(2);
        }

        public int CompressorCruncher(int parameter, double value)
        {
            // Attack and release share one mapping, exp(-1000 / (value × 48000)) with 31
            // fractional bits; value 10 gives ≈ 0.99792, about 2143014000. Threshold is scaled
            // unchanged with 23 bits. Ratio 4 gives 0.75 × 2^31 = 1610612736. Any other parameter
            // is truncated to int as is.
            if (parameter == C_ATTACK || parameter == C_RELEASE)
                return Math.Exp(-1000 / (value * SampleRate)).ToCobraNet(31);
            if (parameter == C_THRESHOLD)
                return value.ToCobraNet(23);
            if (parameter == C_RATIO)
                return (1 - 1 / value).ToCobraNet(31);

            return (int)value;
        }

        public double CompressorAttackFromCobraNet(double value, int sampleRate)
        {
            // Inverse of the attack mapping. The input must already be divided by 2^31 and lie in
            // (0, 1); an input of 1 gives negative infinity.
            return -1000 / (sampleRate * Math.Log(value));
        }

        public double CompressorReleaseFromCobraNet(double value, int sampleRate)
        {
            return -1000 / (sampleRate * Math.Log(value));
        }

        public double CompressorRatioFromCobraNet(double value)
        {
            // 0.75 gives back 4. An input of 1 divides by zero and gives infinity.
            return 1 / (1 - value);
        }

        public double CompressorReductionFromCobraNet(double value)
        {
            return VoltageToDecible(value);
        }

        public CrunchedAutomaticGain AutomaticGainCruncher(UncrunchedAutomaticGain gain)
        {
            // Converts every field on each call, so callers that set only one field get the rest
            // computed from zeros. Recovery time uses the same exponential mapping as response
            // time.
            return new CrunchedAutomaticGain
                {
                    GainStepDSP = CompressorCruncher(C_ATTACK, gain.ResponseTime),
                    RecoveryTimeDSP = CompressorCruncher(C_ATTACK, gain.RecoveryTime),
                    MaxGainDSP = GainCruncher(gain.MaxGain),
                    TargetLevelDSP = GainCruncher(gain.TargetLevel),
                    ThresholdDSP = GainCruncher(gain.Threshold),
                    GainDSP = GainCruncher(gain.GainMeter)
                };
        }

        public UncrunchedAutomaticGain AutomaticGainUncruncher(CrunchedAutomaticGain gain)
        {
            // Each time value is first scaled by 2^-31. The gains are scaled by 2^-23 inside
            // GainUncruncher.
            return new UncrunchedAutomaticGain
                {
                    ResponseTime = CompressorAttackFromCobraNet(gain.GainStepDSP.FromCobraNet(31), SampleRate),
                    RecoveryTime = CompressorAttackFromCobraNet(gain.RecoveryTimeDSP.FromCobraNet(31), SampleRate),
                    MaxGain = GainUncruncher(gain.MaxGainDSP),
                    TargetLevel = GainUncruncher(gain.TargetLevelDSP),
                    Threshold = GainUncruncher(gain.ThresholdDSP),
                    GainMeter = GainUncruncher(gain.GainDSP)
                };
        }

        public class UncrunchedAutomaticGain
        {
            public double ResponseTime { get; set; }
            public double RecoveryTime { get; set; }
            public double MaxGain { get; set; }
            public double TargetLevel { get; set; }
            public double Threshold { get; set; }
            public double GainMeter { get; set; }
        }

        public class CrunchedAutomaticGain
        {
            public int GainStepDSP { get; set; }
            public int RecoveryTimeDSP { get; set; }
            public int MaxGainDSP { get; set; }
            public int TargetLevelDSP { get; set; }
            public int ThresholdDSP { get; set; }
            public int GainDSP { get; set; }
        }
    }

    public static class CruncherEx
    {
        /// <summary>
        /// Changed double converted to int in fixed point arithmetic for CobraNet
        /// </summary>
        public static int ToCobraNet(this double value, int fractionalBits)
        {
            // Scales by 2^fractionalBits and truncates toward zero. 0.5 with 23 bits gives
            // 4194304. A fraction below one step, such as 1e-8 with 23 bits, becomes 0.
            return (int)(value * Math.Pow(2, fractionalBits));
        }

        /// <summary>
        /// Converts fixed point int from CobraNet to a double
        /// </summary>
        public static double FromCobraNet(this int value, int fractionalBits)
        {
            return value / Math.Pow(2, fractionalBits);
        }

        /// <summary>
        /// Converts fixed point double from CobraNet to a double
        /// </summary>
        public static double FromCobraNet(this double value, int fractionalBits)
        {
            return value / Math.Pow(2, fractionalBits);
        }
    }
}
