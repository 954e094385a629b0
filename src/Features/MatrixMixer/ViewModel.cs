/*
 * Screen for a 16-by-7 matrix mixer. It creates one MixerSendViewModel per send, keyed by the
 * offset Cruncher reports for that send, and issues a read for each one. Replies on the device
 * message bus are kept only if they are controlRWValue echoes with one integer argument. They are
 * then matched to a send by offset, and their data goes to UpdateGain. The screen subscribes in
 * its constructor and again on each activation, and unsubscribes on deactivation.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.MatrixMixer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        /// <summary>
        /// Maps a device offset to its send. TryAdd keeps the first send if two targets report the
        /// same offset.
        /// </summary>
        private readonly ConcurrentDictionary<int, MixerSendViewModel> map = new ConcurrentDictionary<int, MixerSendViewModel>();

        public ViewModel()
        {
            DisplayName = "16x7 Matrix Mixer";

            DeviceMessageBus.Subscribe(this);

            // Allocates Channels, which CreateDevice then fills.
            Initialize();

            CreateDevice();
        }

        public MixerChannelViewModel[] Channels { get; private set; }

        public void Handle(HmiMessage info)
        {
            // Only read-write echoes are handled, so replies to controlROValue reads are ignored
            // here.
            if (info.CommandEcho != "controlRWValue")
                return;

            if (info.NumberOfArguments != 1)
                return;

            if (string.IsNullOrEmpty(info.FirstArgument))
                return;

            int offset;
            if (!int.TryParse(info.FirstArgument, out offset))
                return;

            // message is for us?
            MixerSendViewModel vm;
            if (!map.TryGetValue(offset, out vm))
                return;

            vm.UpdateGain(info.Data.ToInt());
        }

        protected override void OnActivate()
        {
            DeviceMessageBus.Subscribe(this);
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close) 
        {
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        private void Initialize()
        {
            Channels = new MixerChannelViewModel[16];
        }

        private void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();

            16.Times(ii =>
            {
                Channels[ii] = new MixerChannelViewModel(ii + 1, 7); // 1 thru 16 x 1 thru 7
                7.Times(oo =>
                {
                    // For ii = 2 and oo = 1 the target is "input_3_output_2_send".
                    var targetName = $"input_{ii + 1}_output_{oo + 1}_send";
                    var offset = cruncher.GetOffsetFor("16x7 Mixer", targetName).ToInt();
                    var mode = cruncher.GetModeFor("16x7 Mixer", targetName);

                    Channels[ii].Sends[oo] = new MixerSendViewModel(offset);
                    map.TryAdd(offset, Channels[ii].Sends[oo]);

                    // The send is mapped before its read is issued, so a fast reply already finds
                    // its entry.
                    ReadDspCommand(offset, mode);
                });
            });
        }

        private static void ReadDspCommand(int offset, string mode)
        {
            var command = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        private static string GetMode(string mode)
        {
            // Any mode other than "rw", in any letter case, reads with controlROValue.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
