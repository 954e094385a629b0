/*
 * Screen for seven mixer output mutes. For each target "g_1" to "g_7" it asks Cruncher for the
 * offset and mode, creates a MuteViewModel labelled "1" to "7", maps it by offset and issues a
 * read. Bus replies are filtered to controlRWValue echoes with one integer argument, and their
 * data goes to the matching mute's UpdateMuteState.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.MixerOutputMute
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        /// <summary>
        /// Offset-to-mute lookup; a duplicate offset keeps the first mute added.
        /// </summary>
        private readonly ConcurrentDictionary<int, MuteViewModel> map = new ConcurrentDictionary<int, MuteViewModel>();

        public ViewModel()
        {
            DisplayName = "Mixer Output Mutes";

            DeviceMessageBus.Subscribe(this);

            Load();

            CreateDevice();
        }

        public MuteViewModel[] Mutes { get; private set; }

        public void Handle(HmiMessage info)
        {
            // Replies to controlROValue reads are ignored by this check.
            if (info.CommandEcho != "controlRWValue")
                return;

            if (info.NumberOfArguments != 1)
                return;

            if (string.IsNullOrEmpty(info.FirstArgument))
                return;

            int offset;
            if (! int.TryParse(info.FirstArgument, out offset))
                return;

            // message is for us?
            MuteViewModel vm = null;
            if (! map.TryGetValue(offset, out vm))
                return;

            vm.UpdateMuteState(info.Data.ToInt());
        }

        private void Load()
        {
            Mutes = new MuteViewModel[7];
        }

        private void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();

            7.Times(ii =>
            {
                // ii = 0 gives target "g_1" and label "1".
                var targetName = $"g_{ii + 1}";
                var offset = cruncher.GetOffsetFor("Mixer O/P Mute", targetName).ToInt();
                var mode = cruncher.GetModeFor("Mixer O/P Mute", targetName);

                Mutes[ii] = new MuteViewModel((ii + 1).ToString(), offset);
                map.TryAdd(offset, Mutes[ii]);

                // Issued after the mapping so a reply can find its mute.
                ReadDspCommand(offset, mode);
            });
        }

        private static void ReadDspCommand(int offset, string mode)
        {
            var command = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        private static string GetMode(string mode)
        {
            // Lower-casing first makes "RW" and "rw" both select controlRWValue.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
