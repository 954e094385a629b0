/*
 * Hosts the DSP page as a conductor that keeps one child screen active at a time. Each Show method
 * resolves a child view model from the IoC container, optionally configures it, and activates it.
 * Channel screens get their channel number through Initialize before activation. Input channels 1
 * to 8 share one view model type, and output channels 1 and 2 share another. Output channels 3, 4
 * and 5 each have their own type. The page subscribes to DeviceMessageBus on initialize and
 * unsubscribes on deactivate.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using brataVia.Features.Automixer;
using brataVia.Features.InputChannel;
using brataVia.Features.InputMeter;
using brataVia.Features.InputMute;
using brataVia.Features.MatrixMixer;
using brataVia.Features.MixerOutputGain;
using brataVia.Features.MixerOutputMute;
using brataVia.Features.MixerOutputMeter;
using brataVia.Features.OutputChannel;
using brataVia.Features.OutputGain;
using brataVia.Features.OutputMeter;
using brataVia.Infrastructure;

namespace brataVia.Features.MainDspPage
{
    [Export]
    public sealed class MainDspViewModel : Conductor<IScreen>.Collection.OneActive
    {
        public MainDspViewModel()
        {
            this.DisplayName = "DSP";
        }

        protected override void OnInitialize()
        {
            // Subscription happens before the base initialize runs, so the page is registered on
            // the bus before any child becomes active.
            DeviceMessageBus.Subscribe(this);
            base.OnInitialize();
        }

        protected override void OnDeactivate(bool close)
        {
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// The configure callback runs before ActivateItem, so the child already has its settings
        /// when its activation hooks fire. For example, ShowInputChannel3 resolves
        /// InputChannel.ViewModel, calls Initialize(3) and then activates it.
        /// </summary>
        public void ShowChild<T>(Action<T> configure = null) where T : IScreen
        {
            var viewModel = IoC.Get<T>();
            if (configure != null)
            {
                configure(viewModel);
            }
            // In a OneActive conductor, ActivateItem deactivates the current child without closing
            // it, then makes this one the active item.
            this.ActivateItem(viewModel);
        }

        public void ShowInputMute()
        {
            this.ShowChild<InputMute.ViewModel>();
        }

        public void ShowInputMeters()
        {
            this.ShowChild<InputMeter.ViewModel>();
        }

        public void ShowInputChannel1()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(1));
        }

        public void ShowInputChannel2()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(2));
        }

        public void ShowInputChannel3()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(3));
        }

        public void ShowInputChannel4()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(4));
        }

        public void ShowInputChannel5()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(5));
        }

        public void ShowInputChannel6()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(6));
        }

        public void ShowInputChannel7()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(7));
        }

        public void ShowInputChannel8()
        {
            this.ShowChild<InputChannel.ViewModel>(vm => vm.Initialize(8));
        }

        public void ShowGatedAutomixer()
        {
            this.ShowChild<Features.Automixer.AutomixerViewModel>();
        }

        public void Show16X7Mixer()
        {
            this.ShowChild<Features.MatrixMixer.ViewModel>();
        }

        public void ShowMixerOutputGain()
        {
            this.ShowChild<Features.MixerOutputGain.ViewModel>();
        }

        public void ShowMixerOutputMute()
        {
            this.ShowChild<Features.MixerOutputMute.ViewModel>();
        }

        public void ShowMixerOutputMeters()
        {
            this.ShowChild<Features.MixerOutputMeter.ViewModel>();
        }

        public void ShowOutputChannel1()
        {
            this.ShowChild<Features.OutputChannel.ViewModel>(vm => vm.Initialize(1));
        }

        public void ShowOutputChannel2()
        {
            this.ShowChild<Features.OutputChannel.ViewModel>(vm => vm.Initialize(2));
        }

        /// <summary>
        /// Output channels 3 to 5 each resolve a distinct type, yet they still receive their number
        /// through Initialize like channels 1 and 2.
        /// </summary>
        public void ShowOutputChannel3()
        {
            this.ShowChild<Features.OutputChannel.ViewModel03>(vm => vm.Initialize(3));
        }

        public void ShowOutputChannel4()
        {
            this.ShowChild<Features.OutputChannel.ViewModel04>(vm => vm.Initialize(4));
        }

        public void ShowOutputChannel5()
        {
            this.ShowChild<Features.OutputChannel.ViewModel05>(vm => vm.Initialize(5));
        }

        
        public void ShowOutputGain()
        {
            this.ShowChild<Features.OutputGain.ViewModel>();
        }

        public void ShowOutputMeters()
        {
            this.ShowChild<Features.OutputMeter.ViewModel>();
        }

        public void DumpPreset()
        {
            var messageListener = Device.MessageListener.GetInstance();
            var count = messageListener.Count;
        }
    }
}
