/*
 * Defines small device command classes whose only job is to supply CommandData. Fixed queries pass
 * a parameter name to CreateHmiReadCommand. The rest pass a text string to EncodeCommand: some
 * strings are fixed, others are built from constructor arguments. Encoding happens inside each
 * getter, so reading CommandData again encodes the same string again. Strings built from arguments
 * are formatted once in the constructor and kept in a readonly field.
 */
using System.Collections.Generic;
using brataVia.Infrastructure;

namespace brataVia.Device.Commands
{
    /// <summary>
    /// Read queries like this one pass only a name; the base class builds the request around it.
    /// </summary>
    public class SysDescCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("sysDescr"); }
        }
    }

    public class DisconnectCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand("7"); }
        }
    }

    public class Rs485BridgeCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("rs485Bridge"); }
        }
    }

    public class Rs485AddressCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("rs485Address"); }
        }
    }

    public class Rs485MasterCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("rs485Master"); }
        }
    }

    public class SerialTxMacCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("serialTxMAC"); }
        }
    }

    public class IpMonCurrentIPCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("ipMonCurrentIP"); }
        }
    }

    public class IfPhysAddressCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("ifPhysAddress"); }
        }
    }

    public class MiscCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("stdUserInteger 4"); }
        }
    }

    public class FirmwareMajorVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("firmwareMajorVersion"); }
        }
    }

    public class FirmwareProtocolVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("firmwareProtocolVersion"); }
        }
    }

    public class FirmwareMinorVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("firmwareMinorVersion"); }
        }
    }

    public class FirmwareHardwarePlatformCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("firmwareHardwarePlatform"); }
        }
    }

    public class ErrorCodeCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("errorCode"); }
        }
    }

    public class ErrorCountCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return CreateHmiReadCommand("errorCount"); }
        }
    }

    public class Preset1RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand("401"); }
        }
    }

    public class Preset2RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand("402"); }
        }
    }

    public class Preset3RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand("403"); }
        }
    }

    public class Preset4RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand("404"); }
        }
    }

    public class PresetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public PresetCommand(string command)
        {
            // The string stored and later encoded is whatever Check returns for command, not
            // command itself.
            mCommand = command.Check();
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }

    public class IBusCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public IBusCommand(int dataSelect, int command, string data)
        {
            // Fields have fixed minimum widths. dataSelect 1, command 5 and data AB give "2 1 05
            // 002 AB". Wider numbers are not cut, so command 123 stays three digits. The length
            // field counts the characters of data, and data.Length is read here, so data must not
            // be null.
            mCommand = string.Format("2 {0:0} {1:00} {2:000} {3}", dataSelect, command, data.Length, data);
            mCommand.Check();
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }

    public class AuxCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public AuxCommand(int command)
            : this(command, null)
        {
        }

        public AuxCommand(int command, string data)
        {
            // command 3 with data x gives 9003x, and command 12 gives 90012. Null or empty data
            // adds nothing, which the one-argument constructor relies on by passing null.
            mCommand = string.Format("900{0:0}", command);

            if (!string.IsNullOrEmpty(data))
                mCommand += data;

            mCommand.Check().Log();
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }

    public class CobraNetSetupCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public CobraNetSetupCommand(int dataSel)
        {
            // dataSel 2 gives 62. Unlike the other built strings, this one is not passed through
            // Check.
            mCommand = string.Format("6{0:0}", dataSel);
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }
}
