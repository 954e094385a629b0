/*
 * Hosts one input channel's automatic gain view and keeps it supplied with data. Initialize
 * creates the AutomaticGainViewModel, subscribes to the device bus and starts a
 * background-priority DispatcherTimer that asks it for a status read every 1000 ms. Every
 * HmiMessage received is forwarded to it. Activation restarts the timer and subscription;
 * deactivation stops both.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.InputChannel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewModel : Screen, IHandle<HmiMessage>
    {
        private DispatcherTimer timer;

        public int ChannelNumber { get; private set; }

        public AutomaticGainViewModel AutomaticGain { get; private set; }

        public void Handle(HmiMessage info)
        {
            AutomaticGain.Handle(info);
        }

        /// <summary>
        /// Must run before activation, since OnActivate and OnDeactivate use the timer created
        /// here.
        /// </summary>
        public void Initialize(int channel)
        {
            AutomaticGain = new AutomaticGainViewModel(channel);
            ChannelNumber = channel;
            DisplayName = string.Format("Input Channel - {0}", ChannelNumber);
            DeviceMessageBus.Subscribe(this);
            StartTimer(1000);
        }

        private void StartTimer(int pollTimeInMs)
        {
            timer = new DispatcherTimer(DispatcherPriority.Background);
            timer.Tick += OnFire;
            timer.Interval = TimeSpan.FromMilliseconds(pollTimeInMs);
            timer.Start();
        }

        private void OnFire(object sender, EventArgs e)
        {
            AutomaticGain.StatusRead();
        }

        protected override void OnActivate()
        {
            DeviceMessageBus.Subscribe(this);
            timer.Start();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DeviceMessageBus.Unsubscribe(this);
            timer.Stop();
            base.OnDeactivate(close);
        }
    }
}
