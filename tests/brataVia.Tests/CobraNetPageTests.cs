using System;
using brataVia.Device.DspElements;
using brataVia.Features.CobraNetPage;
using brataVia.Model;
using Xunit;

namespace brataVia.Tests
{
    public class CobraNetPageTests : IDisposable
    {
        /// <summary>
        /// Built only after the device values are set, so its first reads pick them up; Dispose
        /// stops its timer.
        /// </summary>
        private readonly ViewModel mPage;

        public CobraNetPageTests()
        {
            Rig.Connect();
            Rig.Device.Set("txBundle 1", "77");
            Rig.Device.Set("txPriority 1", "3");
            Rig.Device.Set("txUnicastMode 1", "1");
            Rig.Device.Set("txMaxUnicast 1", "4");
            Rig.Device.Set("txSubCount 1", "8");
            // Only sub-channel 0 of transmitter 1 gets a format. The resolution test expects this
            // value to read as resolution 1, and the sample-rate test expects it to be rewritten.
            Rig.Device.Set("txSubFormat 1 0", "335872");
            Rig.Device.Set("txSubMap 1 2", "5");
            Rig.Device.Set("rxBundle 2", "99");
            Rig.Device.Set("rxPriority 2", "4");
            Rig.Device.Set("rxSubMap 2 3", "6");
            // The first test expects this value to read as sample rate 1 and latency 1.
            Rig.Device.Set("modeRateControl", "1537");
            Rig.Device.Set("conductorPriority", "7");
            // The first error count read becomes the baseline, so the page starts at 0 rather than
            // 10.
            Rig.Device.Set("errorCount", "10");

            mPage = new ViewModel();

            // Conductor priority serves as the sign that the page's first reads have arrived.
            // Until pumps this thread's dispatcher so the replies get handled.
            Assert.True(Rig.Until(() => mPage.CobraNetStatusData.ConductorPriority.Value == 7));
        }

        public void Dispose()
        {
            // Stops the page's polling so it sends no more reads over the shared connection into
            // the next test.
            mPage.DisableTimer();
        }

        [Fact]
        public void OpeningShowsTheTransmittersAndReceiversOfTheDevice()
        {
            var transmitter = mPage.TransmitterData[1];
            Assert.Equal(77, transmitter.BundleNumber.Value);
            Assert.Equal(3, transmitter.Priority.Value);
            Assert.Equal(1, transmitter.UnicastMode.Value);
            Assert.Equal(8, transmitter.TxSubCount.Value);
            // Sub-channels on the page are numbered from one, so SubChannel3 holds device index 2
            // of "txSubMap 1 2".
            Assert.Equal(5, transmitter.SubChannel3.Value);
            var receiver = mPage.ReceiverData[2];
            Assert.Equal(99, receiver.BundleNumber.Value);
            Assert.Equal(4, receiver.Priority.Value);
            Assert.Equal(6, receiver.SubChannel4.Value);
            Assert.Equal(1, mPage.SampleRate.Value);
            Assert.Equal(1, mPage.Latency.Value);
            // Reading the page also fills the DspProcessor copy that preset dumps are built from.
            Assert.Equal(99, DspProcessor.GetInstance().RxBundleValue[2]);
        }

        [Fact]
        public void AChangedReceiverOrTransmitterIsWrittenToTheDeviceAndKeptForPresets()
        {
            mPage.ReceiverData[2].BundleNumber.Value = 55;
            mPage.TransmitterData[1].SubChannel3.Value = 9;

            // Waits on the later of the two writes, then checks the rxBundle write that was made
            // first.
            Assert.True(Rig.Until(() => DspProcessor.GetInstance().TxSubMapValue[1, 2] == 9));
            Assert.Equal("55", Rig.Device.Get("rxBundle 2"));
            Assert.Equal(55, DspProcessor.GetInstance().RxBundleValue[2]);
            Assert.Equal("9", Rig.Device.Get("txSubMap 1 2"));
        }

        [Fact]
        public void SampleRateAndLatencyWriteTheModeRateAndEachTransmittersSubFormat()
        {
            mPage.SampleRate.Value = 0;
            mPage.Latency.Value = 2;

            // Both properties changed, yet the mode rate write must go out exactly once; 1536 is
            // the value the test expects for sample rate 0 with latency 2.
            Assert.True(Rig.Until(() => Rig.Count("11modeRateControl 1536") == 1 && DspProcessor.GetInstance().ModeRateControlValue == 1536));
            Assert.Equal("1536", Rig.Device.Get("modeRateControl"));
            // Changing rate and latency also rewrites the transmitters' sub-formats, checked here
            // at transmitter 3 sub 7 and transmitter 1 sub 0.
            Assert.True(Rig.Until(() => Rig.Device.Get("txSubFormat 3 7") == "278528"));
            Assert.Equal("344064", Rig.Device.Get("txSubFormat 1 0"));
        }

        [Fact]
        public void APollTurnsAnActiveReceiversLedAndTheRxLinkOn()
        {
            Rig.Device.Set("rxStatus 3", "1");

            mPage.GetUpdatedValues();
            Assert.True(Rig.Until(() => mPage.ReceiverData[3].Active.Value == TriStateEnum.Green));
            // RxLink is checked only after a second poll, made once receiver 3 already shows
            // green. Receiver 2, whose status was never set, stays off.
            mPage.GetUpdatedValues();

            Assert.Equal(TriStateEnum.Green, mPage.RxLink.Value);
            Assert.Equal(TriStateEnum.Off, mPage.ReceiverData[2].Active.Value);
            // All tests share the device state, so the status is put back.
            Rig.Device.Set("rxStatus 3", "0");
        }

        [Fact]
        public void TheSubFormatGivesTheResolutionAndTheUnicastValuesAreTranslated()
        {
            var transmitter = mPage.TransmitterData[1];
            Assert.Equal(1, transmitter.Resolution.Value);
            // The page shows max unicast one below the device: 4 reads as 3, and writing 5 below
            // sends 6 to both "txUnicastMode 1" and "txMaxUnicast 1".
            Assert.Equal(3, transmitter.MaxUnicastMode.Value);
            Assert.Equal(4, DspProcessor.GetInstance().TxMaxUnicastValue[1]);

            transmitter.MaxUnicastMode.Value = 5;
            Assert.True(Rig.Until(() => Rig.Device.Get("txUnicastMode 1") == "6"));
            Assert.Equal("6", Rig.Device.Get("txMaxUnicast 1"));

            transmitter.UnicastMode.Value = 0;
            // Unicast mode 0 is written as this fixed value, and a device value of 4 is read back
            // as mode 1.
            Assert.True(Rig.Until(() => Rig.Device.Get("txUnicastMode 1") == "8388607"));

            Rig.Device.Set("txUnicastMode 1", "4");
            mPage.TransmitterUpdate();
            Assert.True(Rig.Until(() => transmitter.UnicastMode.Value == 1));
        }

        [Fact]
        public void ErrorsAreCountedFromTheFirstReportAndAgainAfterAReset()
        {
            // The device holds 10, but this is the first report, so the count is 0. Raising the
            // device to 13 then shows 3.
            Assert.Equal(0, mPage.CobraNetStatusData.ErrorCount.Value);

            Rig.Device.Set("errorCount", "13");
            mPage.CobraNetStatusData.GetErrors();
            Assert.True(Rig.Until(() => mPage.CobraNetStatusData.ErrorCount.Value == 3));

            var reads = Rig.Count("10errorCount");
            // After a reset, the next read only sets a new baseline (13, unchanged), so 14 then
            // shows as 1. The read count confirms that the baseline read was sent.
            mPage.ResetErrors();
            mPage.CobraNetStatusData.GetErrors();
            Assert.True(Rig.Until(() => Rig.Count("10errorCount") == reads + 1));
            Rig.Device.Set("errorCount", "14");
            mPage.CobraNetStatusData.GetErrors();
            Assert.True(Rig.Until(() => mPage.CobraNetStatusData.ErrorCount.Value == 1));
        }
    }
}
