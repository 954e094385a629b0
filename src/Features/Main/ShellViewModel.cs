/*
 * Gates four page dialogs on the device connection state and toggles that connection without
 * blocking the UI. ChangeConnectionState sets IsBusy and runs TryConnect or TryDisconnect on a
 * thread-pool thread. It then flips the model's state and clears IsBusy back on the UI thread. A
 * connect checks the dotted address text, opens the CommandBus connection and confirms it through
 * IConnectionManager. It then requests a system description and queues a read of each read-write
 * DSP coefficient.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using brataVia.Features.CobraNetPage;
using brataVia.Features.MainDspPage;
using brataVia.Features.Preset;
using brataVia.Features.SystemPage;

namespace brataVia.Features.Main
{
    [Export]
    public class ShellViewModel : PropertyChangedBase
    {
        private readonly IWindowManager windowManager;
		private bool isBusy;
        /// <summary>
        /// Nothing in this class signals mWait, so each WaitOne below acts as a fixed delay of its
        /// timeout.
        /// </summary>
        private readonly AutoResetEvent mWait = new AutoResetEvent(false);

        [ImportingConstructor]
        public ShellViewModel(IWindowManager windowManager)
        {
            this.windowManager = windowManager;
            this.Model = new Model();
            Listener = MessageListener.GetInstance();
        }

        public MessageListener Listener {get; private set;} 

        public Model Model {get; set;}

        public Fact CanShowSystemPage
        {
            get { return GetConnectedState(); }
        }

        public Fact CanShowCobraNetPage
        {
            get { return GetConnectedState(); }
        }

        public Fact CanShowMainDspPage
        {
            get { return GetConnectedState(); }
        }

        public Fact CanShowPresetPage
        {
            get { return GetConnectedState(); }
        }

        /// <summary>
        /// Each call builds a new Fact over Model.DeviceConnectionState whose condition holds only
        /// while the value equals Connected, so all four page commands share one rule.
        /// </summary>
        private Fact GetConnectedState()
        {
            return new Fact(
                Model.DeviceConnectionState,
                () => Model.DeviceConnectionState.Value == ConnectionStateEnum.Connected);
        }

        private void ShowWindow<TViewModel>()
        {
            windowManager.ShowDialog(IoC.Get<TViewModel>());
        }

        /// <summary>
        /// ShowDialog is modal, so postAction runs only after the dialog closes; a null postAction
        /// is skipped.
        /// </summary>
        private void ShowWindow<TViewModel>(Action postAction)
        {
            windowManager.ShowDialog(IoC.Get<TViewModel>());
            if (postAction != null)
            {
                postAction();
            }
        }

        public void ShowSystemPage()
        {
            ShowWindow<SystemViewModel>();
        }

        public void ShowCobraNetPage()
        {
            ShowWindow<ViewModel>();
        }

        public void ShowMainDspPage()
        {
            ShowWindow<MainDspViewModel>();
        }

        public void ShowPresetPage()
        {
            // BootStrapper.SetDefaultWaitTime runs once the preset dialog has been closed.
            ShowWindow<PresetViewModel>(BootStrapper.SetDefaultWaitTime);
        }

        public void ChangeConnectionState()
        {
            IsBusy = true;

            // The connect path sleeps 500 + 100 + 10000 = 10600 ms in total, so it runs off the UI
            // thread to keep the window responsive.
            ThreadPool.QueueUserWorkItem(state =>
                {
                    var success = Model.DeviceConnectionState.Value == ConnectionStateEnum.Disconnected
                                      ? TryConnect()
                                      : TryDisconnect();

                    // The model state flips only on success, so a failed connect leaves it
                    // Disconnected; IsBusy is cleared either way.
                    Execute.OnUIThread(() =>
                    {
                        if (success)
                        {
                            Model.ChangeConnectionState();
                        }

                        IsBusy = false;
                    });
                });
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value; 
                NotifyOfPropertyChange(()=>IsBusy);
            }
        }

        /// <summary>
        /// Keeps coefficients whose Mode is exactly "RW" from every device except the three listed
        /// IDs, then issues one read per coefficient; Convert.ToInt32 throws on an Offset that
        /// isn't an integer string.
        /// </summary>
        private void ReadAllValues()
        {
            var dspConfigInfo = Cruncher.GetInstance().CruncherGetConfigInfo();
            var excludedList = new String[] { "113", "166", "23" };
            var readAllValues = dspConfigInfo.Devices.Where(x => !excludedList.Any(el => el == x.ID)).SelectMany(x => x.Coefficients.Where(x2 => x2.Mode.Equals("RW")));

            foreach (var command in readAllValues)
            {
                ReadDspCommand(Convert.ToInt32(command.Offset), command.Mode);
            }
        }

        /// <summary>
        /// The match ignores case: "rw" or "RW" selects controlRWValue, and any other mode, such as
        /// "RO", selects controlROValue.
        /// </summary>
        private static string GetMode(string mode)
        {
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }

        public void ReadDspCommand(int offset, string mode)
        {
            // Example: offset 42 with mode "RW" sends the text "controlRWValue 42".
            var command = string.Format("{0} {1}", GetMode(mode), offset);

            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        private bool TryConnect()
        {
            // An invalid address returns false before any connection is set up, and no message is
            // shown.
            if (!ValidateIpAddress(Model.IpAddress.Value))
            {
                return false;
            }

            CommandBus.SetConnection(Model.IpAddress, Constants.DevicePort);

            mWait.WaitOne(500);

            // IsConnected is checked after the 500 ms delay; on failure the connection set up
            // above is cleared before the message is shown.
            if (!IoC.Get<IConnectionManager>().IsConnected)
            {
                CommandBus.ClearConnection();
                Model.DisplayMessage("Unable to connect to the device.");
                return false;
            }

            mWait.WaitOne(100);

            CommandBus.Execute(new SysDescCommand());

            ReadAllValues();

            // The worker then holds for 10 s after the reads are queued, which keeps IsBusy true
            // for that time.
            mWait.WaitOne(10000);

            return true;
        }

        /// <summary>
        /// Disconnecting reports success in every case; device subscribers get the Disconnected
        /// message before the model shows the text.
        /// </summary>
        private bool TryDisconnect()
        {
            DisconnectFromDevice();
            DeviceMessageBus.Send(new ConnectionMessage
                                      {
                                          ConnectionEvent = ConnectionEventType.Disconnected,
                                          EventMessage = "Disconnected from the device."
                                      });
            Model.DisplayMessage("Disconnected from the device.");
            return true;
        }

        private static void DisconnectFromDevice()
        {
            CommandBus.ClearConnection();
        }

        private static bool ValidateIpAddress(string ipAddress)
        {
            return ValidateIpAddress(ipAddress.Split('.'));
        }

        private static bool ValidateOctect(string octect)
        {
            short octectNumberized;
            if (Int16.TryParse(octect,out octectNumberized) && octectNumberized >= 0 && octectNumberized <= 255)
                return true;
            return false;
        }

        private static bool ValidateIpAddress(string[] ipaddress)
        {
            if (ipaddress.Length != 4)
                return false;
			
           if(ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1]) && ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]))
               return true;

            return false;
        }
    }
}
