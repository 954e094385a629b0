/*
 * Holds the main window's connection state, button caption, system description and device address.
 * It listens on DeviceMessageBus and copies 'sysDescr' replies into SystemDescription.
 * DisplayMessage also overwrites that field, so the last writer wins.
 */
using System;

using Caliburn.Micro;

using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Design.Converters;
using brataVia.Model;
using brataVia.Device.Commands;

namespace brataVia.Features.Main
{
    public sealed class Model : IHandle<HmiMessage>
    {
        public Model()
        {
            // Starts disconnected with a default address. SetConnectionText must run after
            // DeviceConnectionState exists, and it gives the caption 'Connect' at start.
            DeviceConnectionState = new ViewProperty<ConnectionStateEnum>() {UpdateValue = ConnectionStateEnum.Disconnected};
            ConnectionStateText = new ViewProperty<string>();
            SystemDescription = new ViewProperty<string>();
            IpAddress = new ViewProperty<string>() {UpdateValue = "192.168.192.100"};
            SetConnectionText();
            DeviceMessageBus.Subscribe(this);
        }

        public ViewProperty<ConnectionStateEnum> DeviceConnectionState { get; private set; }
        public ViewProperty<string> ConnectionStateText { get; private set; }
        public ViewProperty<string> SystemDescription { get; private set; }
        public ViewProperty<string> IpAddress { get; set; }

        public void Handle(HmiMessage info)
        {
            switch (info.CommandEcho)
            {
                case "sysDescr":
                    SystemDescription.UpdateValue = info.Data;
                    break;
            }
        }
        /// <summary>
        /// Picks the opposite of the state held in UpdateValue and writes it to Value. Disconnected
        /// becomes Connected and anything else becomes Disconnected, then the caption is refreshed.
        /// </summary>
        public void ChangeConnectionState()
        {
            DeviceConnectionState.Value = DeviceConnectionState.UpdateValue == ConnectionStateEnum.Disconnected ?
                                                                                                                ConnectionStateEnum.Connected :
                                                                                                                ConnectionStateEnum.Disconnected;

            SetConnectionText();
        }

        /// <summary>
        /// The caption names the next action: 'Disconnect' while connected and 'Connect' otherwise.
        /// </summary>
        private void SetConnectionText()
        {
            ConnectionStateText.UpdateValue = DeviceConnectionState.UpdateValue == ConnectionStateEnum.Connected ? "Disconnect" : "Connect";
        }

        public void DisplayMessage(string s)
        {
            SystemDescription.UpdateValue = s;
        }
    }
}
