/*
 * Checks the Cruncher singleton, which loads the coefficient configuration and converts between
 * user values and the device's fixed-point integers. The tests cover lookups by device and
 * coefficient name, round trips of each conversion to the device and back, known filter and
 * parametric coefficients, and a mute read from a crunched -100 dB gain. Fixed turns raw device
 * integers back into doubles, with 31 or 23 fractional bits as each conversion expects.
 */
using brataVia.Device;
using brataVia.Features;
using brataVia.Infrastructure;
using Xunit;

namespace brataVia.Tests
{
    public class CruncherTests
    {
        /// <summary>
        /// Every test shares the one instance that GetInstance returns.
        /// </summary>
        private readonly Cruncher mCruncher = Cruncher.GetInstance();

        [Fact]
        public void TheConfigurationLoadsAndAnUnknownCoefficientHasNoOffsetOrMode()
        {
            Assert.True(mCruncher.GetOffsetFor("P8-2/Parametric 8", "a").ToInt() >= 0);
            Assert.Equal("RW", mCruncher.GetModeFor("16x7 Mixer", "input_16_output_7_send"));
            Assert.Equal("RO", mCruncher.GetModeFor("Analog Output Meters", "pk_8"));
            // An unknown device and an unknown coefficient of a known device both give offset -1.
            // For the unknown coefficient, GetModeFor gives an empty string rather than null.
            Assert.Equal(-1, mCruncher.GetOffsetFor("No Such Device", "g_1").ToInt());
            Assert.Equal(-1, mCruncher.GetOffsetFor("Input Mute", "g_17").ToInt());
            Assert.Equal(string.Empty, mCruncher.GetModeFor("Input Mute", "g_17"));
        }

        [Fact]
        public void EachConversionToTheDeviceIsUndoneByItsConversionBack()
        {
            // The last argument is the number of decimal places compared, so each round trip may
            // lose a little; release time is compared to one place.
            Assert.Equal(-12.5, mCruncher.GainUncruncher(mCruncher.GainCruncher(-12.5)), 3);
            Assert.Equal(25, mCruncher.CompressorAttackFromCobraNet(Fixed(mCruncher.CompressorCruncher(mCruncher.C_ATTACK, 25), 31), 48000), 3);
            Assert.Equal(400, mCruncher.CompressorReleaseFromCobraNet(Fixed(mCruncher.CompressorCruncher(mCruncher.C_RELEASE, 400), 31), 48000), 1);
            Assert.Equal(4, mCruncher.CompressorRatioFromCobraNet(Fixed(mCruncher.CompressorCruncher(mCruncher.C_RATIO, 4), 31)), 5);
            // Threshold is checked right after conversion, read with 23 fractional bits, rather
            // than through a conversion back.
            Assert.Equal(-18, Fixed(mCruncher.CompressorCruncher(mCruncher.C_THRESHOLD, -18), 23), 5);
            Assert.Equal(-6, mCruncher.CompressorReductionFromCobraNet(mCruncher.DecibleToVoltage(-6)), 9);
            Assert.Equal(1000, mCruncher.ParametricFrequencyFromCobraNet(Fixed(mCruncher.ParametricFrequencyToCobraNet(1000).ToCobraNet(31), 31)), 1);
            // Bandwidth takes the same frequency and gain on both sides. It is checked with a
            // positive gain and again with a negative gain at another frequency.
            Assert.Equal(1.5, mCruncher.ParametricBandWidthFromCobraNet(1000, mCruncher.ParametricBandwidthToCobraNet(1000, 1.5, 6), 6), 6);
            Assert.Equal(0.5, mCruncher.ParametricBandWidthFromCobraNet(250, mCruncher.ParametricBandwidthToCobraNet(250, 0.5, -9), -9), 6);

            var gain = new Cruncher.UncrunchedAutomaticGain { ResponseTime = 20, RecoveryTime = 500, MaxGain = 12, TargetLevel = -10, Threshold = -40, GainMeter = 3 };
            // The whole automatic gain set is converted and converted back at once; recovery time
            // is compared only to whole units.
            var back = mCruncher.AutomaticGainUncruncher(mCruncher.AutomaticGainCruncher(gain));
            Assert.Equal(20, back.ResponseTime, 2);
            Assert.Equal(500, back.RecoveryTime, 0);
            Assert.Equal(12, back.MaxGain, 4);
            Assert.Equal(-10, back.TargetLevel, 4);
            Assert.Equal(-40, back.Threshold, 3);
            Assert.Equal(3, back.GainMeter, 4);
        }

        [Fact]
        public void AFilterAndABandGiveTheirKnownCoefficients()
        {
            // The result is indexed [coefficient, column]. These settings fill column 0 and leave
            // column 1 zero.
            var lowPass = mCruncher.Calculate(new BandPassSettings(1000, -6, false, 2));
            Assert.Equal(0.830982, lowPass[0, 0], 6);
            Assert.Equal(0.991445, lowPass[1, 0], 6);
            Assert.Equal(1, lowPass[2, 0]);
            Assert.Equal(0.501187, lowPass[3, 0], 6);
            Assert.Equal(0, lowPass[0, 1]);

            // These settings fill both columns, and coefficients 2 and 3 come out negated compared
            // with the first result.
            var highPass = mCruncher.Calculate(new BandPassSettings(1000, -6, true, 4, false, 2, true, 4));
            Assert.Equal(-1, highPass[2, 0]);
            Assert.Equal(0.830982, highPass[0, 1], 6);
            Assert.Equal(-1, highPass[2, 1]);
            Assert.Equal(-0.501187, highPass[3, 0], 6);

            var bypassed = mCruncher.Calculate(new BandPassSettings(1000, 0, true, 4, true, 2, false, 4));
            Assert.Equal(0, bypassed[0, 0]);
            Assert.Equal(0, bypassed[0, 1]);
            // These settings fill column 0 with the first result's value and leave column 1 zero,
            // unlike the settings above, which zero both columns.
            var secondOrderOfFour = mCruncher.Calculate(new BandPassSettings(1000, 0, true, 2, false, 2, false, 4));
            Assert.Equal(0.830982, secondOrderOfFour[0, 0], 6);
            Assert.Equal(0, secondOrderOfFour[0, 1]);

            Assert.Equal(-0.991445, mCruncher.ParametricFrequencyToCobraNet(1000), 6);
            Assert.Equal(0.911474, mCruncher.ParametricBandwidthToCobraNet(1000, 1, 6), 6);
            Assert.Equal(0.830820, mCruncher.ParametricBandwidthToCobraNet(1000, 1, -6), 6);
        }

        [Fact]
        public void AMuteWrittenAsMinus100DecibelReadsBackAsMuted()
        {
            var mute = new MuteViewModel("1", 0);

            // MuteViewModel takes a raw device value: a crunched -100 dB reads as muted, and 0 dB
            // as not muted.
            mute.UpdateMuteState(mCruncher.GainCruncher(-100));
            Assert.True(mute.MuteState.Value);

            mute.UpdateMuteState(mCruncher.GainCruncher(0));
            Assert.False(mute.MuteState.Value);
        }

        /// <summary>
        /// Reads a raw device integer as fixed point with the given number of fractional bits.
        /// </summary>
        private static double Fixed(int value, int fractionalBits)
        {
            return value.FromCobraNet(fractionalBits);
        }
    }
}
