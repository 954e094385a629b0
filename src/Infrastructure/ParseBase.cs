/*
 * Shared helpers that parse the device's hex text and map between raw levels, decibels and module
 * channels.
 */
using System;
using System.Globalization;
using System.Linq;
using brataVia.Model;

namespace brataVia.Infrastructure
{
    public abstract class ParseBase
    {
        /// <summary>
        /// Levels run from 0 to 0xFF and map linearly onto -51.75 to +12 dB, a span of 63.75 dB.
        /// </summary>
        private const double Max = 0xFF;
        private const double MinValue = -51.75;
        private const double Range = 63.75;

        internal string SwapBytes(string s)
        {
            var c = s.ToCharArray();
            // Swaps each adjacent pair of characters, so 1234 becomes 2143; an odd last character
            // stays in place.
            for (int i = 0, j = 0; i < c.Count() / 2; i++, j += 2)
            {
                char tmp = c[j];
                c[j] = c[j + 1];
                c[j + 1] = tmp;
            }
            return new string(c);
        }


        internal int SwapIntegerBytes(int value)
        {
            // Swaps the two nibbles of the low byte and drops higher bits, so 0xCF becomes 0xFC.
            return (value & 0x0F) << 4 | value >> 4 & 0x0F;
        }

        internal int GetInteger(string data, int startIndex, int length)
        {
            var position = new DataPosition(startIndex, length);
            return GetInteger(data, position);
        }

        internal int GetInteger(string data, DataPosition position)
        {
            return ConvertFrom(data.Substring(position.StartIndex, position.Length));
        }

        internal int ConvertFrom(string hexString)
        {
            // Throws a FormatException for text that is not hexadecimal.
            return int.Parse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        internal byte BoolToStateByte(bool state, byte trueByte, byte falseByte)
        {
            return state ? trueByte : falseByte;
        }

        internal Module ChannelToModule(int channel)
        {
            if (channel == 0 || channel == 1)
            {
                return Module.Module1;
            }

            // Integer division gives the module index, so channels 4 and 5 both give (Module)2,
            // pairing channels 2n and 2n+1.
            return channel%2 == 0 ? (Module) (channel/2) : (Module) ((channel - 1)/2);
        }

        internal int ChannelToModuleChannel(int channel)
        {
            // Even channels are the first of a module's pair, and odd ones the second.
            return channel%2 == 0 ? 1 : 2;
        }

        internal double LevelToDecibles(int level)
        {
            // A level of 0 gives -51.75 dB and 255 gives 12 dB.
            return ((level/Max)*Range) + MinValue;
        }

        internal int DecibleToLevel(double db)
        {
            // Inverse of LevelToDecibles: 0 dB gives 207. Convert.ToInt32 rounds to the nearest
            // integer, with halves going to the even one.
            return Convert.ToInt32(Math.Abs(MinValue - db)/Range*Max);
        }
    }
}
