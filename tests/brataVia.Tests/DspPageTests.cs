using System;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Infrastructure;
using Xunit;

namespace brataVia.Tests
{
    public class DspPageTests : DspWindowTests
    {
        [Fact]
        public void AMutePageShowsTheDevicesMutesAndWritesAToggledOne()
        {
            // Mute i on the page is device coefficient g_(i+1), so Mutes[2] below is g_3.
            Rig.Set("Input Mute", "g_1", mCruncher.GainCruncher(0));
            Rig.Set("Input Mute", "g_3", mCruncher.GainCruncher(-100));

            mDsp.ShowInputMute();
            var page = (Features.InputMute.ViewModel)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => page.Mutes[2].MuteState.Value));
            Assert.False(page.Mutes[0].MuteState.Value);
            // Setting a mute writes a crunched -100 dB gain, and clearing one writes 0 dB, as the
            // asserts expect.
            page.Mutes[0].MuteState.Value = true;
            page.Mutes[2].MuteState.Value = false;
            // Only the later write is waited for; the earlier one is checked directly after it.
            Assert.True(Rig.Until(() => Rig.Value("Input Mute", "g_3") == mCruncher.GainCruncher(0)));
            Assert.Equal(mCruncher.GainCruncher(-100), Rig.Value("Input Mute", "g_1"));
        }

        [Fact]
        public void AGainPageAndTheMatrixShowTheDevicesGainsAndWriteChangedOnes()
        {
            Rig.Set("Analog Output Gain", "g_2", mCruncher.GainCruncher(-6));
            mDsp.ShowOutputGain();
            var gains = (Features.OutputGain.ViewModel)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => Math.Abs(gains.Gains[1].Gain.Value + 6) < 0.01));
            gains.Gains[0].Gain.Value = -12;
            Assert.True(Rig.Until(() => Rig.Value("Analog Output Gain", "g_1") == mCruncher.GainCruncher(-12)));

            // A raw 0 shows on the page as -100, as the assert below expects.
            Rig.Set("16x7 Mixer", "input_1_output_1_send", 0);
            Rig.Set("16x7 Mixer", "input_3_output_2_send", mCruncher.GainCruncher(-3));
            mDsp.Show16X7Mixer();
            var mixer = (Features.MatrixMixer.ViewModel)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => Math.Abs(mixer.Channels[2].Sends[1].Gain.Value + 3) < 0.01));
            Assert.Equal(-100, mixer.Channels[0].Sends[0].Gain.Value);
            // The last channel and send, input 16 output 7, shows that the indexing reaches the
            // end of the matrix.
            mixer.Channels[15].Sends[6].Gain.Value = -20;
            Assert.True(Rig.Until(() => Rig.Value("16x7 Mixer", "input_16_output_7_send") == mCruncher.GainCruncher(-20)));

            // After returning, the page must still take a value that arrives as the reply to a
            // read sent through CommandBus.
            ShowAgain(mixer);
            Rig.Set("16x7 Mixer", "input_3_output_2_send", mCruncher.GainCruncher(-9));
            CommandBus.Execute(new SimpleHmiGetCommand(Rig.Register("16x7 Mixer", "input_3_output_2_send")));
            Assert.True(Rig.Until(() => Math.Abs(mixer.Channels[2].Sends[1].Gain.Value + 9) < 0.01));
        }

        [Fact]
        public void AMeterPageFollowsThePeakWhileActiveAndStopsReadingWhenLeft()
        {
            Rig.Set("Mixer O/P Meters", "pk_2", mCruncher.GainCruncher(-20));
            mDsp.ShowMixerOutputMeters();
            var meters = (Features.MixerOutputMeter.ViewModel)mDsp.ActiveItem;

            Assert.True(Rig.Until(() => Math.Abs(meters.Meters[1].Level.Value + 20) < 0.01));
            Assert.Equal(-100, meters.Meters[0].Level.Value);
            Rig.Set("Mixer O/P Meters", "pk_2", mCruncher.GainCruncher(-10));
            Assert.True(Rig.Until(() => Math.Abs(meters.Meters[1].Level.Value + 10) < 0.01));

            mDsp.ShowMixerOutputMute();
            // The first pump lets reads already under way when the page was left finish. The count
            // taken after it must stay the same for the next 1.5 seconds, which shows reading
            // stopped.
            Rig.Pump(1000);
            var read = "10" + Rig.Register("Mixer O/P Meters", "pk_2");
            var reads = Rig.Count(read);
            Rig.Pump(1500);
            Assert.Equal(reads, Rig.Count(read));

            ShowAgain(meters);
            Rig.Set("Mixer O/P Meters", "pk_2", mCruncher.GainCruncher(-30));
            // The page follows the peak again after ShowAgain, so reading restarted.
            Assert.True(Rig.Until(() => Math.Abs(meters.Meters[1].Level.Value + 30) < 0.01));
        }

        [Fact]
        public void TheInputAndOutputMetersFollowThePeakAgainWhenShownAgain()
        {
            mDsp.ShowInputMeters();
            var inputs = (Features.InputMeter.ViewModel)mDsp.ActiveItem;
            // Each meter page is left and shown again before its value is set, so the peak only
            // shows if reading restarts.
            ShowAgain(inputs);
            Rig.Set("Input Meters", "pk_4", mCruncher.GainCruncher(-12));
            Assert.True(Rig.Until(() => Math.Abs(inputs.Meters[3].Level.Value + 12) < 0.01));

            mDsp.ShowOutputMeters();
            var outputs = (Features.OutputMeter.ViewModel)mDsp.ActiveItem;
            ShowAgain(outputs);
            Rig.Set("Analog Output Meters", "pk_5", mCruncher.GainCruncher(-15));
            Assert.True(Rig.Until(() => Math.Abs(outputs.Meters[4].Level.Value + 15) < 0.01));
        }
    }
}
