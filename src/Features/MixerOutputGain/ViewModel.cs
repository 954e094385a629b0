/*
 * Shows seven output gain strips for the Mixer O/P Gain block and keeps them updated from device
 * replies. The constructor subscribes to the message bus and allocates the strips. For each strip
 * it then looks up the coefficient offset and mode, records the strip under its offset and
 * requests its current value. Handle routes each reply to the strip with the matching offset.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.MixerOutputGain
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        private readonly ConcurrentDictionary<int, GainStripViewModel> map = new ConcurrentDictionary<int, GainStripViewModel>();

        public ViewModel()
        {
            DisplayName = "Mixer Output Gain";

            DeviceMessageBus.Subscribe(this);

            Load();
            CreateDevice();
        }

        public GainStripViewModel[] Gains { get; private set; }

        public void Handle(HmiMessage info)
        {
            // A reply reaches a strip only if it echoes controlRWValue and has a single argument
            // that parses as an int offset known to the map. Anything else is ignored.
            if (info.CommandEcho != "controlRWValue") return;
            if (info.NumberOfArguments != 1) return;
            if (string.IsNullOrEmpty(info.FirstArgument)) return;

            int offset;
            if (!int.TryParse(info.FirstArgument, out offset)) return;

            GainStripViewModel gain;
            if (!map.TryGetValue(offset, out gain)) return;

            gain.UpdateGain(info.Data.ToInt());
        }

        private void Load()
        {
            Gains = new GainStripViewModel[7];
        }

        private void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();

            7.Times(ii =>
                {
                    var name = string.Format("g_{0}", ii + 1);

                    // Index ii names g_{ii + 1}, so index 0 reads g_1. Each strip is mapped before
                    // its read is sent, and a repeated offset keeps the first strip.
                    var offset = cruncher.GetOffsetFor("Mixer O/P Gain", name).ToInt();
                    var mode = cruncher.GetModeFor("Mixer O/P Gain", name);

                    Gains[ii] = new GainStripViewModel((ii+1).ToString(), offset);
                    map.TryAdd(offset, Gains[ii]);

                    ReadDspCommand(offset, mode);
                }
            );
        }

        private static void ReadDspCommand(int offset, string mode)
        {
            // Offset 12 with mode rw gives controlRWValue 12, which is sent as 10controlRWValue
            // 12.
            var command = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        private static string GetMode(string mode)
        {
            // The match ignores case, so RW or rw selects read-write. Anything else selects
            // read-only, including the empty string GetModeFor returns when no mode is set.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
