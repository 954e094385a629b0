using System;
using System.Linq;
using brataVia.Development;
using brataVia.Infrastructure;

namespace brataVia.Device
{
    public static class CruncherEx
    {
        /// <summary>
        /// Changed double converted to int in fixed point arithmetic for CobraNet
        /// </summary>
        public static int ToCobraNet(this double value, int fractionalBits)
        {
            return (int)(value * Math.Pow(2, fractionalBits));
        }

        /// <summary>
        /// Converts fixed point int from CobraNet to a double
        /// </summary>
        public static double FromCobraNet(this int value, int fractionalBits)
        {
            return value / Math.Pow(2, fractionalBits);
        }

        /// <summary>
        /// Converts fixed point double from CobraNet to a double
        /// </summary>
        public static double FromCobraNet(this double value, int fractionalBits)
        {
            return value / Math.Pow(2, fractionalBits);
        }
    }
}
