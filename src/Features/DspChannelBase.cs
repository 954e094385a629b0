/*
 * Base class for channel view models that talk to the DSP through HMI text commands and route the
 * replies back by offset. ExecuteReadRequest asks the Cruncher for each parameter's offset and
 * mode, records the pair in OffsetMap and ParameterMap, and sends a read. When a reply arrives as
 * an HmiMessage, Handle maps its first argument back to a parameter name through OffsetMap and
 * runs the Action<int> that a subclass stored in ActionMap under that name. Writes and status
 * reads by name look the offset up in ParameterMap, so a name must be registered first, and
 * unknown names are ignored without error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    public abstract class DspChannelBase 
    {
        /// <summary>
        /// Keyed by parameter name; subclasses add the handlers that Process calls with the integer
        /// data from the reply.
        /// </summary>
        public readonly ConcurrentDictionary<string, Action<int>> ActionMap = new ConcurrentDictionary<string, Action<int>>();

        /// <summary>
        /// The reverse of ParameterMap, from offset to name; because it is filled with TryAdd, the
        /// first name registered for an offset wins.
        /// </summary>
        public readonly ConcurrentDictionary<int, string> OffsetMap = new ConcurrentDictionary<int, string>();

        protected DspChannelBase()
        {

        }

        public readonly ConcurrentDictionary<string, int> ParameterMap = new ConcurrentDictionary<string, int>();

        public abstract void StatusRead();

        public void WriteDspCommand(int offset, int value, string mode = "rw")
        {
            // Example: offset 12 and value -100 in the default mode produce "controlRWValue 12
            // -100".
            var request = string.Format("{0} {1} {2}", GetMode(mode), offset, value);

            var command = new SimpleHmiSetCommand(request);
            CommandBus.Execute(command);
        }

        public void WriteDspCommand(string key, int value, string mode = "rw")
        {
            int offset;
            if (!ParameterMap.TryGetValue(key, out offset))
            {
                return;
            }
            WriteDspCommand(offset, value, mode);
        }

        /// <summary>
        /// Any mode other than "rw" (compared case-insensitively) maps to the read-only command, so
        /// "ro", "RO" or an unexpected string all give controlROValue; a null mode throws.
        /// </summary>
        private static string GetMode(string mode)
        {
            const string write = "controlRWValue";
            const string read = "controlROValue";

            if (mode.ToLowerInvariant() == "rw")
            {
                return write;
            }
            return read;
        }

        public void ReadDspCommand(int offset, string mode)
        {
            var request = string.Format("{0} {1}", GetMode(mode), offset);
            var command = new SimpleHmiGetCommand(request);
            CommandBus.Execute(command);
        }

        public void ReadStatusCommand(string key)
        {
            int offset;
            if (!ParameterMap.TryGetValue(key, out offset))
            {
                return;
            }
            ReadDspCommand(offset, "ro");
        }

        public void ExecuteReadRequest(
            Cruncher c,
            string path,
            IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                var offset = c.GetOffsetFor(path, name).ToInt();
                var mode = c.GetModeFor(path, name);

                // TryAdd leaves existing entries unchanged, so requesting the same name again
                // keeps the first mapping but still sends another read.
                OffsetMap.TryAdd(offset, name);
                ParameterMap.TryAdd(name, offset);

                ReadDspCommand(offset, mode);
            }
            
        }

        /// <summary>
        /// Accepts only echoes of the two commands GetMode builds, and only with exactly one
        /// argument, the offset. The reply's Data becomes the value through ToInt, so non-numeric
        /// data reaches the action as -1.
        /// </summary>
        public void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "controlRWValue" && info.CommandEcho != "controlROValue")
            {
                return;
            }

            //We must have exactly one arguement.
            if (info.NumberOfArguments != 1)
            {
                return;
            }

            //Nothing more to do.
            if (string.IsNullOrEmpty(info.FirstArgument))
            {
                return;
            }

            int offset;

            //Offset must be valid.
            if (!int.TryParse(info.FirstArgument, out offset))
            {
                return;
            }

            string parameter;

            //Find the event mapped to the offset.
            if (OffsetMap.TryGetValue(offset, out parameter))
            {
                //Find the action mapped to event.
                Process(parameter, info.Data.ToInt());
            }
        }

        private void Process(string parameter, int value)
        {
            Action<int> action;
            if (ActionMap.TryGetValue(parameter, out action))
            {
                //Run the action with data.
                action(value);
            }
        }
    }
}
