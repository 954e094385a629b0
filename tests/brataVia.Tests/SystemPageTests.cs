/*
 * Tests the system settings page against a simulated device: the constructor connects the rig,
 * seeds device values, builds the page and waits for it to load. Each test then either checks the
 * values shown or changes a field, calls the page's matching set method, and polls the device with
 * Rig.Until until the written value appears.
 */
using System.Linq;
using brataVia.Device.DspElements;
using brataVia.Features.SystemPage;
using Xunit;

namespace brataVia.Tests
{
    public class SystemPageTests
    {
        private readonly SystemViewModel mPage;

        public SystemPageTests()
        {
            Rig.Connect();
            Rig.Device.Set("rs485Bridge", "2");
            Rig.Device.Set("rs485Address", "42");
            Rig.Device.Set("rs485Master", "1");
            Rig.Device.Set("serialTxMAC", "0:1b:2c:3:4d:5e");
            Rig.Device.Set("firmwareMajorVersion", "2");
            Rig.Device.Set("firmwareMinorVersion", "0");
            Rig.Device.Set("firmwareProtocolVersion", "18");
            Rig.Device.Set("firmwareHardwarePlatform", "137");
            Rig.Device.Set("ipMonCurrentIP", "10.0.0.7");
            Rig.Device.Set("ifPhysAddress", "00:60:2b:aa:bb:cc");
            Rig.Device.Set("aux0", "10.0.0.5");
            Rig.Device.Set("aux1", "00:11:22:aa:bb:cc");

            mPage = new SystemViewModel();

            // The page fills in asynchronously, so the constructor waits for the uppercased aux1
            // value to appear before any test reads the page.
            Assert.True(Rig.Until(() => mPage.EthernetData.MacAddress.Value == "00:11:22:AA:BB:CC"));
        }

        [Fact]
        public void OpeningShowsTheDevicesValues()
        {
            // The device holds "2" for the bridge, and the page shows it as index 1.
            Assert.Equal(1, mPage.Rs485Data.BridgeStatus.Value);
            Assert.Equal("42", mPage.Rs485Data.Address.Value);
            Assert.Equal(1, mPage.Rs485Data.PortMode.Value);
            // Each byte of the stored "0:1b:2c:3:4d:5e" is zero-padded to two hex digits and
            // uppercased for display.
            Assert.Equal("00:1B:2C:03:4D:5E", mPage.Rs485Data.MacAddress.Value);
            // Built from protocol, major and minor as "18.2.0", followed by the hardware platform
            // as the processor.
            Assert.Equal("Firmware Version : 18.2.0   Processor : 137", mPage.CobraNetData.FirmwareInfo.Value);
            Assert.Equal("10.0.0.7", mPage.CobraNetData.IpAddress.Value);
            Assert.Equal("00:60:2B:AA:BB:CC", mPage.CobraNetData.MacAddress.Value);
            Assert.Equal("10.0.0.5", mPage.EthernetData.IpAddress.Value);
        }

        [Fact]
        public void TheAddressesSetAreWrittenToTheDevice()
        {
            mPage.Rs485Data.Address.Value = "17";
            mPage.AddressSet();
            mPage.CobraNetData.IpAddress.Value = "10.1.2.3";
            mPage.CobraNetAddressSet();
            mPage.EthernetData.IpAddress.Value = "10.4.5.6";
            mPage.EthernetAddressSet();

            // The Ethernet address is written last, so the test waits on aux0 and then checks the
            // other writes directly.
            Assert.True(Rig.Until(() => Rig.Device.Get("aux0") == "10.4.5.6"));
            Assert.Equal("17", Rig.Device.Get("rs485Address"));
            Assert.Equal("17", DspProcessor.GetInstance().Rs485Address);
            Assert.Equal("10.1.2.3", Rig.Device.Get("ipMonStaticIP"));
            // A CobraNet address set is expected in both the static and the current IP.
            Assert.Equal("10.1.2.3", Rig.Device.Get("ipMonCurrentIP"));
        }

        [Fact]
        public void AnInvalidEthernetAddressIsNotWrittenAndTheValuesAreReadAgain()
        {
            // Clearing first leaves Received holding only the messages this test causes.
            Rig.Device.ClearReceived();
            mPage.EthernetData.IpAddress.Value = "10.0.0.300";

            mPage.EthernetAddressSet();

            Assert.True(Rig.Until(() => mPage.EthernetData.IpAddress.Value == "10.0.0.5"));
            // The octet 300 makes the address invalid, so the rig records just these two messages
            // and no aux0 write.
            Assert.Equal(new[] { "9000", "9001" }, Rig.Device.Received);
            Assert.Equal("10.0.0.5", Rig.Device.Get("aux0"));
        }

        [Fact]
        public void TheBridgeStatusIsAnIndexOfTheDevicesValue()
        {
            mPage.Rs485Data.BridgeStatus.Value = 0;
            mPage.BridgeStatusSet();
            // Index 0 is sent as the raw command for value "0", while index 1 below stores "2".
            Assert.True(Rig.Until(() => Rig.Device.Received.LastOrDefault() == "11rs485Bridge 0"));

            mPage.Rs485Data.BridgeStatus.Value = 1;
            mPage.BridgeStatusSet();
            Assert.True(Rig.Until(() => Rig.Device.Get("rs485Bridge") == "2"));
        }

        [Fact]
        public void TheRemoteMacIsShownInHexPairsAndWrittenSwappedToBothSerialMacs()
        {
            mPage.Rs485Data.MacAddress.Value = "00:1B:2C:03:4D:5E";

            mPage.RemoteMacAddressSet();

            // Bytes are swapped within each pair, so 00 1B, 2C 03, 4D 5E become 1B00, 032C, 5E4D,
            // and twelve zeros pad the result to 24 hex digits.
            Assert.True(Rig.Until(() => Rig.Device.Get("serialRxMAC") == "1B00032C5E4D000000000000"));
            Assert.Equal("1B00032C5E4D000000000000", Rig.Device.Get("serialTxMAC"));
        }
    }
}
