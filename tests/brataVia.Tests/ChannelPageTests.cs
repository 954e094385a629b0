/*
 * Opens input and output channel pages with values stored in the rig beforehand. The tests check
 * that the pages show those values and that edits reach the device as mCruncher computes them.
 * They also check that after ShowAgain a page still follows values the device changes.
 */
using System;
using brataVia.Device;
using Xunit;

namespace brataVia.Tests
{
    public class ChannelPageTests : DspWindowTests
    {
        [Fact]
        public void AnInputChannelShowsItsAutomaticGainAndWritesAChangedThreshold()
        {
            Rig.Set("AGC2", "dsp_bypass", 1);
            Rig.Set("AGC2", "dsp_threshold", mCruncher.GainCruncher(-30));
            Rig.Set("AGC2", "dsp_gain", mCruncher.GainCruncher(4));

            mDsp.ShowInputChannel2();
            var page = (Features.InputChannel.ViewModel)mDsp.ActiveItem;

            Assert.Equal("Input Channel - 2", page.DisplayName);
            Assert.True(Rig.Until(() => Math.Abs(page.AutomaticGain.ThresholdLevel.Value + 30) < 0.01));
            Assert.True(page.AutomaticGain.Bypass.Value);
            // Changing the gain on the device after the page has opened shows that the page keeps
            // reading it, not just once on opening.
            Rig.Set("AGC2", "dsp_gain", mCruncher.GainCruncher(6));
            Assert.True(Rig.Until(() => Math.Abs(page.AutomaticGain.Gain.Value - 6) < 0.01));

            page.AutomaticGain.ThresholdLevel.Value = -36;
            Assert.True(Rig.Until(() => Rig.Value("AGC2", "dsp_threshold") == mCruncher.GainCruncher(-36)));

            ShowAgain(page);
            Rig.Set("AGC2", "dsp_gain", mCruncher.GainCruncher(2));
            Assert.True(Rig.Until(() => Math.Abs(page.AutomaticGain.Gain.Value - 2) < 0.01));
        }

        [Fact]
        public void AnOutputChannelShowsAFilterAndABandAndWritesAChangedFrequencyAsTheCruncherGivesIt()
        {
            // Rows 0, 1 and 3 of the first column of the computed low pass become a_1, b_1 and k,
            // and each is checked later with the same ToCobraNet argument it was stored with.
            var lowPass = mCruncher.Calculate(new BandPassSettings(1000, 0, false, 2));
            Rig.Set("LPFO1", "a_1", lowPass[0, 0].ToCobraNet(31));
            Rig.Set("LPFO1", "b_1", lowPass[1, 0].ToCobraNet(31));
            Rig.Set("LPFO1", "k", lowPass[3, 0].ToCobraNet(30));
            Rig.Set("P8-1/Parametric 3", "b", mCruncher.ParametricFrequencyToCobraNet(2500).ToCobraNet(31));
            Rig.Set("P8-1/Parametric 3", "g", mCruncher.DecibleToVoltage(-3).ToCobraNet(29));
            Rig.Set("P8-1/Parametric 3", "a", mCruncher.ParametricBandwidthToCobraNet(2500, 2, -3).ToCobraNet(31));

            mDsp.ShowOutputChannel1();
            var page = (Features.OutputChannel.ViewModel)mDsp.ActiveItem;

            // The band's bandwidth is the condition waited on; the other filter values are then
            // asserted at once.
            Assert.True(Rig.Until(() => Math.Abs(page.Band3.Bandwidth.Value - 2) < 0.001));
            Assert.Equal(1000, page.LowPass.Frequency.Value, 1);
            Assert.Equal(0, page.LowPass.Gain.Value, 3);
            Assert.False(page.LowPass.Bypass.Value);
            Assert.Equal(2500, page.Band3.Frequency.Value, 1);
            Assert.Equal(-3, page.Band3.Gain.Value, 3);

            page.LowPass.Frequency.Value = 2000;
            // The expected coefficients keep the page's current gain, so only the frequency
            // differs from what was stored above.
            var expected = mCruncher.Calculate(new BandPassSettings(2000, page.LowPass.Gain.Value, false, 2));
            // c_1 is never stored by the test, so the wait also requires the page to have written
            // it as 1.
            Assert.True(Rig.Until(() => Rig.Value("LPFO1", "b_1") == expected[1, 0].ToCobraNet(31) && Rig.Value("LPFO1", "c_1") == 1));
            Assert.Equal(expected[0, 0].ToCobraNet(31), Rig.Value("LPFO1", "a_1"));
            // k is checked by counting a received write line, "11", its register, a space and the
            // value, rather than by reading the stored value.
            Assert.True(Rig.Until(() => Rig.Count(string.Format("11{0} {1}", Rig.Register("LPFO1", "k"), expected[3, 0].ToCobraNet(30))) > 0));

            page.Band3.Frequency.Value = 3000;
            Assert.True(Rig.Until(() => Rig.Value("P8-1/Parametric 3", "b") == mCruncher.ParametricFrequencyToCobraNet(3000).ToCobraNet(31)));
            // A new frequency also rewrites the bandwidth coefficient a, computed from 3000 with
            // the unchanged bandwidth and gain.
            Assert.Equal(mCruncher.ParametricBandwidthToCobraNet(3000, page.Band3.Bandwidth.Value, page.Band3.Gain.Value).ToCobraNet(31), Rig.Value("P8-1/Parametric 3", "a"));

            ShowAgain(page);
            Rig.Set("CLO-1/Compressor", "dsp_reduction", mCruncher.DecibleToVoltage(-9).ToCobraNet(31));
            Assert.True(Rig.Until(() => page.Compressor.Reduction.Value == "-9dB"));
        }

        [Fact]
        public void ACompressorShowsItsSettingsAndStatusAndWritesAChange()
        {
            Rig.Set("CLO-3/Compressor", "dsp_attack", mCruncher.CompressorCruncher(mCruncher.C_ATTACK, 20));
            Rig.Set("CLO-3/Compressor", "dsp_ratio", mCruncher.CompressorCruncher(mCruncher.C_RATIO, 3));
            Rig.Set("CLO-3/Compressor", "soft_knee", 6.0.ToCobraNet(23));
            // The page shows region 1 as "Knee".
            Rig.Set("CLO-3/Compressor", "region", 1);

            mDsp.ShowOutputChannel3();
            var page = (Features.OutputChannel.ViewModel03)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => Math.Abs(page.Compressor.SoftKnee.Value - 6) < 0.001));
            Assert.Equal(20, page.Compressor.Attack.Value, 2);
            Assert.Equal(3, page.Compressor.Ratio.Value, 4);
            Assert.Equal("Knee", page.Compressor.Region.Value);
            Rig.Set("CLO-3/Compressor", "dsp_reduction", mCruncher.DecibleToVoltage(-6).ToCobraNet(31));
            Assert.True(Rig.Until(() => page.Compressor.Reduction.Value == "-6dB"));

            page.Compressor.Threshold.Value = -10;
            page.Compressor.Release.Value = 250;
            // Release is set last and waited on; the threshold, set before it, is then asserted
            // directly, stored in dB through ToCobraNet(23) rather than through
            // CompressorCruncher.
            Assert.True(Rig.Until(() => Rig.Value("CLO-3/Compressor", "dsp_release") == mCruncher.CompressorCruncher(mCruncher.C_RELEASE, 250)));
            Assert.Equal((-10.0).ToCobraNet(23), Rig.Value("CLO-3/Compressor", "threshold"));

            ShowAgain(page);
            Rig.Set("CLO-3/Compressor", "dsp_reduction", mCruncher.DecibleToVoltage(-9).ToCobraNet(31));
            Assert.True(Rig.Until(() => page.Compressor.Reduction.Value == "-9dB"));
        }

        [Fact]
        public void ChannelFourReadsItsOwnFiltersWithTheHighPassBypassedAndInverted()
        {
            // An a_1 of 0 shows as a bypassed high pass, and a negative k, the -6 dB voltage
            // negated, still shows a gain of -6.
            Rig.Set("HPFO4", "a_1", 0);
            Rig.Set("HPFO4", "k", (-mCruncher.DecibleToVoltage(-6)).ToCobraNet(30));
            // b_1 holds the cosine of 2π·500/48000, which the page reads back as a low-pass
            // frequency of 500; the value comes from the "LXO2" block.
            Rig.Set("LXO2", "b_1", Math.Cos(2 * Math.PI * 500 / 48000).ToCobraNet(31));

            mDsp.ShowOutputChannel4();
            var page = (Features.OutputChannel.ViewModel04)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => Math.Abs(page.LowPass.Frequency.Value - 500) < 0.1));
            Assert.True(page.HighPass.Bypass.Value);
            Assert.Equal(-6, page.HighPass.Gain.Value, 3);
            Assert.Equal("Output Channel - 4", page.DisplayName);
        }

        [Fact]
        public void ADelayChangeOnChannelFiveIsWritten()
        {
            mDsp.ShowOutputChannel5();
            var page = (Features.OutputChannel.ViewModel05)mDsp.ActiveItem;

            page.Delay2.Delay.Value = 12.5;
            page.Delay2.Gain.Value = -6;

            Assert.True(Rig.Until(() => Rig.Value("Delay 50ms", "delay_gain_2") == mCruncher.GainCruncher(-6)));
            // A delay of 12.5 is written as 600, 48 steps per unit, and the gain goes through
            // GainCruncher.
            Assert.Equal(600, Rig.Value("Delay 50ms", "delay_2"));

            ShowAgain(page);
            Rig.Set("CLO-5/Compressor", "dsp_reduction", mCruncher.DecibleToVoltage(-9).ToCobraNet(31));
            Assert.True(Rig.Until(() => page.Compressor.Reduction.Value == "-9dB"));
        }
    }
}
