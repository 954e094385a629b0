/*
 * Holds shared constants; DevicePort is the port number 49152.
 */
namespace brataVia.Infrastructure
{
    public class Constants
    {
        public const int DevicePort = 49152;
    }
}
