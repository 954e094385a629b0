/*
 * Screen showing 16 input meter strips. Each strip is keyed by the DSP offset that Cruncher gives
 * for "pk_1" to "pk_16". While the screen is active, a TimedActionExecutor queues a read for every
 * meter each 400 ms. Replies echoed as controlROValue with a single offset argument update the
 * matching strip's level. Activation resumes polling, deactivation pauses it, and closing ends it.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.InputMeter
{
    /// <summary>
    /// NonShared gives each import its own instance, and with it its own polling task.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        readonly TimedActionExecutor executor;
        /// <summary>
        /// Maps DSP offset to strip. TryAdd ignores a duplicate offset, so the first strip keeps
        /// it.
        /// </summary>
        readonly ConcurrentDictionary<int, MeterStripViewModel> map = new ConcurrentDictionary<int, MeterStripViewModel>();

        public ViewModel()
        {
            DisplayName = "Input Meters";
            DeviceMessageBus.Subscribe(this);
            Load();
            CreateDevice();
            // Created last. The executor starts in the skip state, so no reads are sent until
            // OnActivate.
            executor = new TimedActionExecutor(ReadStatus, 400);
        }

        public MeterStripViewModel[] Meters { get; private set; }

        public void Handle(HmiMessage info)
        {
            // Replies echoed as controlRWValue are not handled here.
            if (info.CommandEcho != "controlROValue")
                return;
            if (info.NumberOfArguments != 1) 
                return;
            if (string.IsNullOrEmpty(info.FirstArgument)) 
                return;

            int offset;
            if (!int.TryParse(info.FirstArgument, out offset))
                return;

            MeterStripViewModel meter;
            if (map.TryGetValue(offset, out meter))
            {
                meter.UpdateLevel(info.Data.ToInt());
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
            // Close ends the polling task permanently, while Skip only pauses it until the next
            // activation.
            executor.SetState(close ? PollEnum.Close : PollEnum.Skip);
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        static void ReadStatus()
        {
            var cruncher = Cruncher.GetInstance();
            // i runs from 0 to 15, giving names pk_1 to pk_16.
            16.Times(i =>
                         {
                             var name = string.Format("pk_{0}", (i + 1));
                             var offset = cruncher.GetOffsetFor("Input Meters", name).ToInt();
                             var mode = cruncher.GetModeFor("Input Meters", name);
                             ReadDspCommand(offset, mode);
                         });
        }

        void Load()
        {
            Meters = new MeterStripViewModel[16];
        }

        void CreateDevice()
        {
            var cruncher = Cruncher.GetInstance();
            16.Times(i =>
                         {
                             var name = string.Format("pk_{0}", (i + 1));
                             var offset = cruncher.GetOffsetFor("Input Meters", name).ToInt();
                             // Strips receive 1-based numbers matching their pk_ names.
                             Meters[i] = new MeterStripViewModel("Input Meters", i + 1);
                             map.TryAdd(offset, Meters[i]);
                         });
        }

        static void ReadDspCommand(int offset, string mode)
        {
            // For example, mode "RO" and offset 120 produce "controlROValue 120".
            var commandLine = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(commandLine));
        }

        static string GetMode(string mode)
        {
            // The comparison ignores case, so "RW" or "rw" selects the RW command and every other
            // mode the RO one.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
