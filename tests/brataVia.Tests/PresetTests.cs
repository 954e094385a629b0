/*
 * Tests preset store and recall. Storing sends a header, the message listener's DSP values and the
 * DspProcessor's amp settings as lines whose page counts the test adds up. Recalling sends "402"
 * and brings a stored value back on the device. The tests also check that DumpAmpSettings lays
 * settings out in 32-character slots, that an equalizer's dump has a fixed size, and that the
 * private ProcessPresetData sends only text shaped like a preset. Tests that drive the preset page
 * restore the global wait time afterwards.
 */
using System.Linq;
using System.Reflection;
using brataVia.Device;
using brataVia.Device.DspElements;
using brataVia.Features.Preset;
using brataVia.Infrastructure;
using Xunit;

namespace brataVia.Tests
{
    using ShellViewModel = Features.Main.ShellViewModel;

    public class PresetTests
    {
        private readonly Cruncher mCruncher = Cruncher.GetInstance();

        public PresetTests()
        {
            Rig.Connect();
        }

        [Fact]
        public void AStoredDspPresetIsRecalledByTheDevice()
        {
            var pause = BootStrapper.GlobalPollRate;
            Rig.Set("Analog Output Gain", "g_1", mCruncher.GainCruncher(-6));
            var offset = mCruncher.GetOffsetFor("Analog Output Gain", "g_1").ToInt();
            // The shell reads this one coefficient so that the message listener, whose items the
            // stored preset carries, holds the -6 dB value.
            new ShellViewModel(new Caliburn.Micro.WindowManager()).ReadDspCommand(offset, "RW");
            var listener = MessageListener.GetInstance();
            Assert.True(Rig.Until(() => listener.GetItems().Any(x => x.Key == offset && x.Value == mCruncher.GainCruncher(-6))));
            // Clears what the device has received so only the store's lines are counted.
            Rig.Device.ClearReceived();
            try
            {
                var page = new PresetViewModel();
                page.SelectedPreset.Value = 1;

                page.StoreDsp();

                // Each line starting with 302 carries its page count at characters 6 to 8; the
                // header text starts at character 9.
                var pages = Rig.Device.Received.Where(x => x.StartsWith("302")).ToList();
                Assert.StartsWith("302000005", pages[0]);
                var header = pages[0].Substring(9, 256);
                // The header opens with the listener count in four digits. With preset 1 selected,
                // it carries "0166preset002" at offset 8, where 0166 matches the 166 slots
                // DumpAmpSettings uses.
                Assert.Equal(listener.Count.ToString("0000"), header.Substring(0, 4));
                Assert.Equal("0166preset002", header.Substring(8, 13));
                // Sixteen characters per listener entry, rounded up to whole 256-character pages:
                // 300 entries give (4800 + 255) / 256 = 19 pages. The total adds the header page,
                // one more page and the 22 pages of amp settings.
                var dspPages = (listener.Count * 16 + 255) / 256;
                Assert.Equal(1 + dspPages + 1 + 22, pages.Sum(x => int.Parse(x.Substring(6, 3))));

                Rig.Set("Analog Output Gain", "g_1", mCruncher.GainCruncher(0));
                page.RecallDsp();

                // Recall must bring back the stored -6 dB after the device value was changed to 0
                // dB.
                Assert.True(Rig.Until(() => Rig.Value("Analog Output Gain", "g_1") == mCruncher.GainCruncher(-6)));
                Assert.Contains("402", Rig.Device.Received);
            }
            finally
            {
                BootStrapper.SetWaitTime(pause);
            }
        }

        [Fact]
        public void TheAmpSettingsFillSlotsOf32CharactersAndWholePages()
        {
            var processor = DspProcessor.GetInstance();
            processor.TxBundleValue[2] = 12;
            processor.ConductorPriorityValue = 9;
            var settings = string.Empty;

            // Returns the 166 slots used. The text is padded to 22 pages of 256 characters, which
            // is 176 slots of 32.
            Assert.Equal(166, processor.DumpAmpSettings(ref settings));

            Assert.Equal(22 * 256, settings.Length);
            // A slot holds the setting text and a tab, then zeros up to 32 characters: 14
            // characters plus 18 zeros here. "txBundle 2" is slot 10, and conductor priority is
            // slot 165, the last one used.
            Assert.Equal("txBundle 2 12\t" + new string('0', 18), settings.Substring(10 * 32, 32));
            Assert.Equal("conductorPriority 9\t" + new string('0', 12), settings.Substring(165 * 32, 32));
            // Slots after the last used one hold only zeros.
            Assert.Equal(new string('0', 64), settings.Substring(166 * 32, 64));
        }

        [Fact]
        public void AnEqualizersDumpHoldsItsTwoFiltersAndEightBands()
        {
            var dump = new long[38];

            // DumpDspData returns how many values it wrote from start index 0, here all 38 of the
            // array.
            Assert.Equal(38, new ParametricEq(1).DumpDspData(ref dump, 0));
        }

        [Fact]
        public void APresetThatIsNotWholePagesLosesItsLineEndAndOtherTextIsNotSent()
        {
            var pause = BootStrapper.GlobalPollRate;
            // ProcessPresetData is private, so the test calls it through reflection with the
            // preset text as its one argument.
            var send = typeof(PresetViewModel).GetMethod("ProcessPresetData", BindingFlags.NonPublic | BindingFlags.Instance);
            // 512 characters, two 256-character pages, opening the way a stored header does.
            var preset = "000100000166preset002".PadRight(512, '0');
            Rig.Device.ClearReceived();
            try
            {
                var page = new PresetViewModel();

                // Text that does not open like a preset is not sent. A real preset loses its
                // trailing line end, so only its 512 characters go out, behind the 301 prefix.
                send.Invoke(page, new object[] { "not a preset".PadRight(512, '0') });
                send.Invoke(page, new object[] { preset + "\r\n" });

                Assert.True(Rig.Until(() => Rig.Device.Received.Any()));
                Assert.Equal(new[] { "301000002" + preset }, Rig.Device.Received);
            }
            finally
            {
                BootStrapper.SetWaitTime(pause);
            }
        }
    }
}
