using brataVia.Device;
using brataVia.Features.Automixer;
using brataVia.Model;
using Xunit;

namespace brataVia.Tests
{
    public class AutomixerPageTests : DspWindowTests
    {
        private const string Automixer = "Gated Automixer";
        private readonly AutomixerViewModel mPage;

        public AutomixerPageTests()
        {
            Rig.Set(Automixer, "dsp_mic_threshold", mCruncher.GainCruncher(-30));
            // The page shows this 480 as a GateHoldTime of 10, a ratio of 48 to one, the same
            // ratio by which the channel tests' delay of 12.5 becomes 600.
            Rig.Set(Automixer, "dsp_gate_hold_time", 480);
            Rig.Set(Automixer, "dsp_mic_response_time", mCruncher.CompressorCruncher(mCruncher.C_ATTACK, 50));
            Rig.Set(Automixer, "dsp_max_open", 3);
            Rig.Set(Automixer, "dsp_master_on", 1);
            Rig.Set(Automixer, "dsp_noise", mCruncher.GainCruncher(-60));
            for (var channel = 1; channel <= 8; channel++)
            {
                Rig.Set(Automixer, "dsp_priority_" + channel, channel == 1 || channel == 3 ? 1 : 0);
                Rig.Set(Automixer, "dsp_bypass_" + channel, channel == 2 ? 1 : 0);
                Rig.Set(Automixer, "dsp_open_" + channel, 0);
            }

            mDsp.ShowGatedAutomixer();
            mPage = (AutomixerViewModel)mDsp.ActiveItem;

            // Channels 1 and 3 are the only ones given priority, so "1 3" shows that the page has
            // read the per-channel values; each test starts only after that.
            Assert.True(Rig.Until(() => mPage.Priority == "1 3"));
        }

        [Fact]
        public void OpeningShowsTheDevicesValues()
        {
            Assert.Equal("Gated Automixer", mPage.DisplayName);
            Assert.Equal(-30, mPage.Threshold, 3);
            Assert.Equal(10, mPage.GateHoldTime);
            Assert.Equal(50, mPage.NomResponseTime, 2);
            Assert.Equal(3, mPage.MaxOpen);
            Assert.True(mPage.LinkMaster);
            Assert.False(mPage.LastMicOn);
            Assert.Equal(-60, mPage.BackgroundLevel, 2);
            // Channels is zero-based: index 1 is channel 2, the one bypassed above, and index 2 is
            // channel 3.
            Assert.True(mPage.Channels[1].Bypass);
            Assert.Equal(1, mPage.Channels[2].Priority);
            Assert.Equal("3", mPage.Channels[2].ChannelName);
        }

        [Fact]
        public void AChangedThresholdWritesItAndItsSquare()
        {
            mPage.Threshold = -20;

            // Squaring a linear gain doubles its level in dB, so a threshold of -20 dB gives a
            // squared value of -40 dB.
            Assert.True(Rig.Until(() => Rig.Value(Automixer, "dsp_mic_threshold_squared") == mCruncher.GainCruncher(-40)));
            Assert.Equal(mCruncher.GainCruncher(-20), Rig.Value(Automixer, "dsp_mic_threshold"));
        }

        [Fact]
        public void AChannelsBypassAndPriorityAreWritten()
        {
            mPage.Channels[4].Bypass = true;
            mPage.Channels[4].Priority = 1;

            Assert.True(Rig.Until(() => mPage.Priority == "1 3 5"));
            Assert.Equal(1, Rig.Value(Automixer, "dsp_bypass_5"));
            Assert.Equal(1, Rig.Value(Automixer, "dsp_priority_5"));
        }

        [Fact]
        public void NomAndTheOpenLedsFollowTheDeviceWhileActiveAndStopWhenLeft()
        {
            Rig.Set(Automixer, "dsp_nom", 2);
            Rig.Set(Automixer, "dsp_open_4", 1);

            Assert.True(Rig.Until(() => mPage.Nom == 2 && mPage.Channels[3].Open == TriStateEnum.Green));
            Assert.Equal(TriStateEnum.Off, mPage.Channels[2].Open);

            // While another page is shown, the count of dsp_nom read requests ("10" and its
            // register) taken after a first pause must not grow during a second one.
            mDsp.ShowInputMute();
            Rig.Pump(1500);
            var read = "10" + Rig.Register(Automixer, "dsp_nom");
            var reads = Rig.Count(read);
            Rig.Pump(1500);
            Assert.Equal(reads, Rig.Count(read));

            mDsp.ActivateItem(mPage);
            Rig.Set(Automixer, "dsp_nom", 3);
            Assert.True(Rig.Until(() => mPage.Nom == 3));
        }
    }
}
