/*
 * Shows eight analog output meters and refreshes them by polling. The constructor allocates the
 * meter strips and maps each meter's DSP offset to its strip. It then starts a TimedActionExecutor
 * that calls ReadValues with period 500. ReadValues sends a get command per meter, and Handle
 * routes each controlROValue reply to the strip registered for its offset. Activation and
 * deactivation switch the executor's polling state and the bus subscription.
 */
namespace brataVia.Features.OutputMeter
{
    #region Using

    using System.Collections.Concurrent;
    using System.ComponentModel.Composition;
    using Caliburn.Micro;
    using Device;
    using Device.Commands;
    using Events;
    using Infrastructure;
    using Model;

    #endregion

    /// <summary>
    /// NonShared makes MEF build a fresh instance for every import instead of sharing one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ViewModel))]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        private readonly TimedActionExecutor executor;

        /// <summary>
        /// Keys are DSP offsets from the "Analog Output Meters" block. Handle uses them to find the
        /// strip a reply belongs to.
        /// </summary>
        private readonly ConcurrentDictionary<int, MeterStripViewModel> map =
            new ConcurrentDictionary<int, MeterStripViewModel>();

        public ViewModel()
        {

            DisplayName = "Output Meters";
            DeviceMessageBus.Subscribe(this);
            // Load must come before CreateDevice, which writes into the Meters array that Load
            // allocates.
            Load();
            CreateDevice();
            executor = new TimedActionExecutor(ReadValues, 500);
        }

        public MeterStripViewModel[] Meters { get; private set; }

        public void Handle(HmiMessage info)
        {
            // Only read-only value replies with exactly one argument, a numeric offset, are
            // accepted. Offsets not in map are ignored.
            if (info.CommandEcho != "controlROValue")
            {
                return;
            }

            if (info.NumberOfArguments != 1)
            {
                return;
            }
            if (string.IsNullOrEmpty(info.FirstArgument))
            {
                return;
            }
            int offset;
            if (!int.TryParse(info.FirstArgument, out offset))
            {
                return;
            }
            MeterStripViewModel found;
            if (map.TryGetValue(offset, out found))
            {
                found.UpdateLevel(info.Data.ToInt());
            }
        }

        protected override void OnActivate()
        {
            executor.SetStateToExecute();
            DeviceMessageBus.Subscribe(this);
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Closing sets PollEnum.Close and any other deactivation sets PollEnum.Skip. The bus
            // subscription is dropped in both cases.
            executor.SetState(close ? PollEnum.Close : PollEnum.Skip);
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        private static void ReadValues()
        {
            var cruncher = Cruncher.GetInstance();
            8.Times(ii =>
                        {
                            // For ii from 0 to 7 the names are pk_1 to pk_8. Offset and mode are
                            // looked up again on every poll.
                            var name = string.Format("pk_{0}", ii + 1);
                            var offset = cruncher.GetOffsetFor("Analog Output Meters", name).ToInt();
                            var mode = cruncher.GetModeFor("Analog Output Meters", name);
                            ReadDspCommand(offset, mode);
                        });
        }

        private void Load()
        {
            Meters = new MeterStripViewModel[8];
        }

        private void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();
            8.Times(ii =>
                        {
                            var name = string.Format("pk_{0}", ii + 1);
                            var offset = cruncher.GetOffsetFor("Analog Output Meters", name).ToInt();
                            cruncher.GetModeFor("Analog Output Meters", name);
                            Meters[ii] = new MeterStripViewModel("Analog Output Meters", ii + 1);
                            // If two names resolve to the same offset, TryAdd keeps the first
                            // strip, and the later one never receives updates.
                            map.TryAdd(offset, Meters[ii]);
                        });
        }

        private static void ReadDspCommand(int offset, string mode)
        {
            // Sends "<mode> <offset>" as a get command, with the mode chosen by GetMode.
            var command = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        private static string GetMode(string mode)
        {
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
