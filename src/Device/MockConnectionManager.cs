/*
 * Every IConnectionManager member here does nothing: connecting, disconnecting and both send
 * methods discard their arguments, and IsConnected always returns true whatever was called before.
 */
using brataVia.Design.UserControls;
using brataVia.Device.Commands;

namespace brataVia.Device
{
    public class MockConnectionManager : IConnectionManager
    {
        public void ConnectToDevice(string host, int port)
        {

        }

        public void DisconnectFromDevice()
        {

        }

        public void SendCommand(IDeviceCommand commandToSend)
        {
        }

        public bool IsConnected { get { return true; } }

        public void SendNowCommand(IDeviceCommand commandToSendNow)
        {
        }
    }
}
