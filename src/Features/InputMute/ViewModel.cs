/*
 * Builds sixteen input mute view models and looks up each one's offset and read/write mode in the
 * configuration. It then sends a read request to the device for each mute. Replies arrive on the
 * device message bus, and Handle routes each controlRWValue reply to the mute registered under
 * that offset. The constructor subscribes before any read is sent, and Load must run before
 * CreateDevice because it allocates the array that CreateDevice fills.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.InputMute
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        public ViewModel()
        {
            DisplayName = "Input Mutes";

            DeviceMessageBus.Subscribe(this);
            
            Load();
            CreateDevice();
        }

        public MuteViewModel[] Mutes { get; private set; }

        #region IHandle<HmiMessage> Members

        /// <summary>
        /// Only single-argument controlRWValue replies are used, so replies to controlROValue reads
        /// are ignored. For example, an echo of "controlRWValue" with argument "42" updates map[42]
        /// with the message data; unknown offsets are dropped.
        /// </summary>
        public void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "controlRWValue")
                return;
            if (info.NumberOfArguments != 1)
                return;
            if (string.IsNullOrEmpty(info.FirstArgument))
                return;

            int offset;
            if (!int.TryParse(info.FirstArgument, out offset))
                return;
            MuteViewModel mute = null;

            if (!map.TryGetValue(offset, out mute))
                return;
            mute.UpdateMuteState(info.Data.ToInt());
        }

        #endregion

        #region Mute Device

        /// <summary>
        /// Keyed by device offset; TryAdd keeps the first mute if two tags share an offset.
        /// </summary>
        private readonly ConcurrentDictionary<int, MuteViewModel> map = new ConcurrentDictionary<int, MuteViewModel>();


        private void Load()
        {
            Mutes = new MuteViewModel[16];
        }

        private void CreateDevice()
        {
            var configuration = Cruncher.GetInstance();
            // For index ii the tag is g_{ii+1}, so index 0 reads tag g_1 and is labelled "1".
            16.Times(ii =>
                         {
                             var tag = string.Format("g_{0}", ii + 1);
                             var offset = configuration.GetOffsetFor("Input Mute", tag).ToInt();
                             var mode = configuration.GetModeFor("Input Mute", tag);
                             Mutes[ii] = new MuteViewModel((ii + 1).ToString(), offset);
                             map.TryAdd(offset, Mutes[ii]);
                             ReadDspCommand(offset, mode);
                         });
        }

        /// <summary>
        /// For example, mode "RW" and offset 42 send "controlRWValue 42"; any other mode sends
        /// controlROValue.
        /// </summary>
        private static void ReadDspCommand(int offset, string mode)
        {
        	var dspCommand = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(dspCommand));
        }

        private static string GetMode(string mode)
        {
            // The comparison ignores case, so "rw", "RW" and "Rw" all select the read/write
            // command.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }

        #endregion
    }

   
}
