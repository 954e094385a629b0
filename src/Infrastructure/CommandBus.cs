/*
 * Static entry point that resolves the IConnectionManager from the Caliburn.Micro container on
 * every call. It forwards connect, disconnect and command sends to it. The params overload sends
 * its commands one at a time in array order, and an empty array sends nothing.
 */
using System.Linq;
using brataVia.Device;
using brataVia.Device.Commands;
using Caliburn.Micro;

namespace brataVia.Infrastructure
{
    public class CommandBus
    {
        public static void SetConnection(string host, int port)
        {
            IoC.Get<IConnectionManager>().ConnectToDevice(host, port);
        }

        public static void ClearConnection()
        {
            IoC.Get<IConnectionManager>().DisconnectFromDevice();
        }

        public static void Execute(IDeviceCommand commandToSend)
        {
            IoC.Get<IConnectionManager>().SendCommand(commandToSend);
        }

        public static void Execute(params IDeviceCommand[] commandsToSend)
        {
            commandsToSend.ToList().ForEach(Execute);
        }
    }
}
