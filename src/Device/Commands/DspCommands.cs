/*
 * Wraps DSP query or write text as device commands. A get puts 10 before the given text and a set
 * puts 11 before it. Both encode the string again each time CommandData is read.
 */
using System.Collections.Generic;
using brataVia.Infrastructure;

namespace brataVia.Device.Commands
{
    public class SimpleHmiGetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public SimpleHmiGetCommand(string command)
        {
            mCommand = string.Format("10{0}", command);
            mCommand.Check();
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }

    public sealed class SimpleHmiSetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public SimpleHmiSetCommand(string command)
        {
            mCommand = string.Format("11{0}", command);
            mCommand.Check();
            // Echo keeps the caller's text without the 11 prefix, tagged write:.
            Echo = "write:" + command;
        }

        public override IEnumerable<byte> CommandData
        {
            get { return EncodeCommand(mCommand); }
        }
    }
}
