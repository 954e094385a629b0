/*
 * Base for device commands: it holds the bytes to send and an Echo string, and builds HMI read and
 * write payloads. The command text is trimmed, prefixed with 10 for a read or 11 for a write,
 * ended with a newline and encoded as UTF-8, so " x " is read as the bytes of 10x and a newline.
 */
using System.Collections.Generic;
using System.Text;

namespace brataVia.Device.Commands
{
    public abstract class DeviceCommandBase : IDeviceCommand
    {
        public virtual IEnumerable<byte> CommandData { get; set; }

        public virtual string Echo { get; set; }

        internal IEnumerable<byte> CreateHmiReadCommand(string command)
        {
            var trimmedCommand = command.Trim();
            var fullCommand = string.Format("10{0}", trimmedCommand);
            // Returns null instead of bytes when ValidateHmiCommand rejects the trimmed text.
            return !ValidateHmiCommand(trimmedCommand)
                       ? null
                       : EncodeCommand(fullCommand);
        }

        internal IEnumerable<byte> CreateHmiWriteCommand(string command)
        {
            var trimmedCommand = command.Trim();
            var fullCommand = string.Format("11{0}", trimmedCommand);
            return !ValidateHmiCommand(trimmedCommand)
                       ? null
                       : EncodeCommand(fullCommand);
        }

        private static bool ValidateHmiCommand(string command)
        {
            return true;
        }

        internal IEnumerable<byte> EncodeCommand(string commandToEncode)
        {
            return Encoding.UTF8.GetBytes(commandToEncode + '\n');
        }
    }
}
