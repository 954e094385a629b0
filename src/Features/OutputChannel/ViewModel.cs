/*
 * Screen for one output channel, holding its high-pass and low-pass filters, eight parametric
 * bands and a compressor view. Initialize must be called before the screen is activated or
 * receives messages: it builds the views, subscribes to the device message bus and starts a
 * one-second timer that polls compressor status. Every incoming bus message goes to all views.
 * Deactivation unsubscribes and stops the timer, and activation resubscribes and restarts it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using brataVia.Device;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.OutputChannel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewModel : Conductor<IScreen>.Collection.OneActive, IHandle<HmiMessage>
    {
        /// <summary>
        /// Created only in Initialize; OnActivate and StopTimer use it, so activating before
        /// Initialize throws.
        /// </summary>
        private DispatcherTimer timer;

        public int ChannelNumber { get; private set; }

        public HighPassDataView HighPass { get; private set; }
        public LowPassDataView LowPass { get; private set; }

        public ParametricDataView Band1 { get; private set; }
        public ParametricDataView Band2 { get; private set; }
        public ParametricDataView Band3 { get; private set; }
        public ParametricDataView Band4 { get; private set; }
        public ParametricDataView Band5 { get; private set; }
        public ParametricDataView Band6 { get; private set; }
        public ParametricDataView Band7 { get; private set; }
        public ParametricDataView Band8 { get; private set; }

        public CompressorDataView Compressor { get; private set; }

        /// <summary>
        /// Forwards each message to all eleven views without filtering, leaving each view to pick
        /// out what concerns it.
        /// </summary>
        public void Handle(HmiMessage info)
        {
            HighPass.Handle(info);
            LowPass.Handle(info);

            Band1.Handle(info);
            Band2.Handle(info);
            Band3.Handle(info);
            Band4.Handle(info);
            Band5.Handle(info);
            Band6.Handle(info);
            Band7.Handle(info);
            Band8.Handle(info);

            Compressor.Handle(info);
        }

        public void Initialize(int channel)
        {
            LowPass = new LowPassDataView(channel, "LPFO{0}", new BandPassParameters(2, 2, false));
            HighPass = new HighPassDataView(channel, "HXO{0}", new BandPassParameters(4, 4, false));

            Band1 = new ParametricDataView(channel, 1, "P8-{0}/Parametric {1}");
            Band2 = new ParametricDataView(channel, 2, "P8-{0}/Parametric {1}");
            Band3 = new ParametricDataView(channel, 3, "P8-{0}/Parametric {1}");
            Band4 = new ParametricDataView(channel, 4, "P8-{0}/Parametric {1}");
            Band5 = new ParametricDataView(channel, 5, "P8-{0}/Parametric {1}");
            Band6 = new ParametricDataView(channel, 6, "P8-{0}/Parametric {1}");
            Band7 = new ParametricDataView(channel, 7, "P8-{0}/Parametric {1}");
            Band8 = new ParametricDataView(channel, 8, "P8-{0}/Parametric {1}");

            Compressor = new CompressorDataView(channel, "CLO-{0}/Compressor");

            // Set before SetPageName, which reads it; channel 3 gives "Output Channel - 3".
            ChannelNumber = channel;
            SetPageName();

            DeviceMessageBus.Subscribe(this);
            StartTimer(1000);
        }


        private void StartTimer(int pollTimeInMs)
        {

            // Ticks run on the dispatcher thread at background priority, behind input and
            // rendering work, so the handler can touch view state directly.
            timer = new DispatcherTimer(DispatcherPriority.Background);
            timer.Tick += OnFire;
            timer.Interval = TimeSpan.FromMilliseconds(pollTimeInMs);
            timer.Start();
        }

        private void OnFire(object sender, EventArgs e)
        {
            // Requests fresh compressor status on every tick while the timer runs.
            Compressor.StatusRead();
        }

        private void StopTimer()
        {
            timer.Stop();
        }

        protected override void OnActivate()
        {
            DeviceMessageBus.Subscribe(this);
            timer.Start();
            base.OnActivate();
        }

        /// <summary>
        /// Runs on both plain deactivation and close, so a hidden or closed channel stops polling
        /// and stops receiving messages.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            DeviceMessageBus.Unsubscribe(this);
            StopTimer();
            base.OnDeactivate(close);
        }

        private void SetPageName()
        {
            DisplayName = string.Format("Output Channel - {0}", ChannelNumber);
        }
    }
}
