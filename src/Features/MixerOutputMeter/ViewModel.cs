/*
 * Shows seven output peak meters and refreshes them from the device. CreateDevice looks up the
 * offset of each coefficient pk_1 to pk_7 under "Mixer O/P Meters", builds a MeterStripViewModel
 * for it and maps offset to meter. ReadValues, handed to a TimedActionExecutor with 500, sends one
 * read-only request per coefficient. Handle passes each single-argument controlROValue reply to
 * the meter at its offset. Activation and deactivation switch the executor's state and the bus
 * subscription.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.MixerOutputMeter
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        private const string DevicePath = "Mixer O/P Meters";
        private readonly TimedActionExecutor executor;
        private readonly ConcurrentDictionary<int, MeterStripViewModel> map = new ConcurrentDictionary<int, MeterStripViewModel>();

        public ViewModel()
        {
            DisplayName = "Mixer Output Meters";
            DeviceMessageBus.Subscribe(this);
            Meters = new MeterStripViewModel[7];
            CreateDevice();
            executor = new TimedActionExecutor(ReadValues, 500);
        }

        public MeterStripViewModel[] Meters { get; private set; }

        public void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "controlROValue" || info.NumberOfArguments != 1)
                return;

            int offset;
            MeterStripViewModel meter;
            // Replies whose offset does not parse or matches no meter are dropped.
            if (int.TryParse(info.FirstArgument, out offset) && map.TryGetValue(offset, out meter))
                meter.UpdateLevel(info.Data.ToInt());
        }

        protected override void OnActivate()
        {
            executor.SetStateToExecute();
            DeviceMessageBus.Subscribe(this);
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            executor.SetState(close ? PollEnum.Close : PollEnum.Skip);
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Looks each offset up again on every call rather than reusing the map.
        /// </summary>
        private static void ReadValues()
        {
            var cruncher = Cruncher.GetInstance();
            7.Times(ii =>
            {
                var name = string.Format("pk_{0}", ii + 1);
                var command = string.Format("controlROValue {0}", cruncher.GetOffsetFor(DevicePath, name).ToInt());
                CommandBus.Execute(new SimpleHmiGetCommand(command));
            });
        }

        private void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();
            // Index ii holds coefficient pk_{ii+1}, so Meters[0] is pk_1, numbered 1. A repeated
            // offset keeps only the first meter in the map.
            7.Times(ii =>
            {
                var offset = cruncher.GetOffsetFor(DevicePath, string.Format("pk_{0}", ii + 1)).ToInt();
                Meters[ii] = new MeterStripViewModel(DevicePath, ii + 1);
                map.TryAdd(offset, Meters[ii]);
            });
        }
    }
}
