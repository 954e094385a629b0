/*
 * Holds the RS-485 settings shown on the system page (bridge status, address, port mode and MAC
 * address) and keeps them in step with the device. GetValues sends four query commands. Handle
 * receives HmiMessage instances from the bus subscribed to in the constructor, picks the property
 * by the echoed command name and converts the data. The Update methods send "name value" set
 * commands built from the current property values, some followed by a get. The address is also
 * copied to the DspProcessor singleton whenever it is received or set.
 */
using System;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.SystemPage
{
    public class Rs485DataView : IHandle<HmiMessage>
    {
        #region Construction
        public Rs485DataView()
        {
            BridgeStatus = new ViewProperty<int>();
            Address = new ViewProperty<string>();
            PortMode = new ViewProperty<int>();
            MacAddress = new ViewProperty<string>();
            DeviceMessageBus.Subscribe(this);
        }
        #endregion

        #region Properties
        public virtual ViewProperty<int> BridgeStatus { get; private set; }
        public virtual ViewProperty<string> Address { get; private set; }
        public virtual ViewProperty<int> PortMode { get; private set; }
        public virtual ViewProperty<string> MacAddress { get; private set; }
        #endregion

        public void Handle(HmiMessage info)
        {
            switch (info.CommandEcho)
            {
                case "rs485Bridge":
                    // Device codes map to indexes with 1 skipped: 0→0, 2→1, 3→2, while code 1 also
                    // yields 0. GetBridgeValue reverses the mapping. Non-numeric data makes
                    // Convert.ToInt32 throw.
                    BridgeStatus.UpdateValue = GetBridgeIndex(Convert.ToInt32(info.Data));
                    break;
                case "rs485Address":
                    Address.UpdateValue = Update485Address(info.Data);
                    break;
                case "rs485Master":
                    PortMode.UpdateValue = Convert.ToInt32((info.Data));
                    break;
                case "serialTxMAC":
                    MacAddress.UpdateValue = CorrectMacAddressFormat(info.Data);
                    break;
            }
        }
        public void GetValues()
        {
            CommandBus.Execute(new Rs485BridgeCommand(), new Rs485AddressCommand(), new Rs485MasterCommand(), new SerialTxMacCommand());
        }
        #region private methods
        private static string Update485Address(string value)
        {
            DspProcessor.GetInstance().Rs485Address = value;
            return value;
        }

        private static string CorrectMacAddressFormat(string currentFormat)
        {
            string[] parts = currentFormat.Split(':');
            // Anything other than six colon-separated parts is returned unchanged. Each part is
            // parsed as hex and reprinted as two uppercase digits, so "a:1b:…" becomes "0A:1B:…".
            // A non-hex part throws.
            if (parts.Length != 6) return currentFormat;
            return  string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                ConvertFrom(parts[0]), ConvertFrom(parts[1]), ConvertFrom(parts[2]), ConvertFrom(parts[3]), ConvertFrom(parts[4]), ConvertFrom(parts[5]));
        }
        private static int ConvertFrom(string hexString)
        {
            return Int32.Parse(hexString, System.Globalization.NumberStyles.HexNumber,
                               System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion
        #region public methods

        public void UpdateBridgeStatus()
        {
            string cmd = string.Format("{0} {1}", "rs485Bridge", GetBridgeValue(BridgeStatus.Value));
            CommandBus.Execute(new SimpleHmiSetCommand(cmd));
        }

        public void UpdateAddress()
        {
            string address = Address.Value;
            string cmd = string.Format("{0} {1}", "rs485Address", address);
            // The get after the set makes the device report its stored address back through
            // Handle.
            CommandBus.Execute(new SimpleHmiSetCommand(cmd), new SimpleHmiGetCommand("rs485Address"));
            // The address is copied to DspProcessor immediately, without waiting for that reply.
            Update485Address(address);
        }

        public void UpdatePortMode()
        {
            string cmd = string.Format("{0} {1}", "rs485Master", PortMode.Value);
            CommandBus.Execute(new SimpleHmiSetCommand(cmd), new SimpleHmiGetCommand("rs485Master"));
        }

        public void UpdateMacAddress()
        {
            string[] parts = MacAddress.Value.Split(':');
            // Octets are swapped in pairs, then 12 zero characters are appended:
            // "01:23:45:67:89:AB" becomes "23016745AB89000000000000". Fewer than six parts throws
            // here.
            string value = parts[1] + parts[0] + parts[3] + parts[2] + parts[5] + parts[4] +
                new System.Text.StringBuilder(12).Insert(0, "0", 12);

            string key = "serialTxMAC";
            string cmd = string.Format("{0} {1}", key, value);
            CommandBus.Execute(new SimpleHmiSetCommand(cmd));

            // The same value is sent under both the TX and RX keys, with no read-back.
            key = "serialRxMAC";
            cmd = string.Format("{0} {1}", key, value);
            CommandBus.Execute(new SimpleHmiSetCommand(cmd));
        }

        private static int GetBridgeIndex(int bridge)
        {
            if (bridge == 0) return 0;
            return bridge - 1;
        }

        private static int GetBridgeValue(int index)
        {
            if (index == 0) return 0;
            return index + 1;
        }
        #endregion

    }
}
