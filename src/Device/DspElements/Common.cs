/*
 * Shared constants and helpers for DSP elements: mapping offsets to HMI addresses, parsing signed
 * numbers, packing address and data into one long, hex formatting, and reading preset files.
 */
using System;
using System.IO;

namespace brataVia.Device.DspElements
{
    public abstract class Common
    {
        public const int SampleRate = 48000; // Sample Rate
        public const int BlockSize = 16; // Block Size to Send Data out in
        public const double RampTc = 0.075; // Ramp Time Constant
        public const int ClipHoldTime = 1; // 1 sec Clip LED On
        public const int Send = 1; // Send To Hmi Var
        public const int NoSend = 0; // Don't Send To Hmi Var

        /// <summary>
        /// Only the exact string "RW" selects the first base; any other mode uses the second. For
        /// example, offset 10 in "RW" gives 483338.
        /// </summary>
        public int GetHmiAddress(int offset, string mode)
        {
            if (mode == "RW") 
                return (offset + 483328);
            return (offset + 499712);
        }

        /// <summary>
        /// Throws on an empty string because of s[0]. The parse follows the current culture.
        /// </summary>
        public double GetVal(string s)
        {
            var c = s[0];
            if (c == '-')
            {
                s = s.Remove(0, 1);
                return System.Convert.ToDouble(s) * -1;
            }
            return System.Convert.ToDouble(s);
        }

        /// <summary>
        /// Puts addr in the high 32 bits and data's raw bits in the low 32. Masking stops a
        /// negative data value from sign-extending over the address, so addr 1 with data -1 gives
        /// 0x1FFFFFFFF.
        /// </summary>
        public long ByteSwapCombine(int addr, int data)
        {
            long tmpAddr = addr;
            long tmpData = data & 0xffffffff;
            tmpAddr = tmpAddr << 32;
            tmpAddr = tmpAddr | tmpData;
            return (tmpAddr);
        }

        /// <summary>
        /// Left-pads with zeros up to len characters and returns longer values as they are, so
        /// ("1f", 4) gives "001f".
        /// </summary>
        public string Hextoa(string value, int len)
        {
            short i = 0;
            var cnt = value.Length;
            var retval = value;
            while (i < (len - cnt))
            {
                retval = "0" + retval;
                i++;
            }
            return retval;
        }

        /// <summary>
        /// Always eight lowercase hex digits; negative values show their two's complement, so -1
        /// gives "ffffffff".
        /// </summary>
        public string Ltoa(int value)
        {
            return string.Format("{0:x8}", value);
        }

        /// <summary>
        /// The file name is relative, so it is resolved against the process's current directory.
        /// </summary>
        public string[] ReadControlFile(int presetNumber)
        {
            var fileName = string.Format("preset{0}.cfg", presetNumber);
            return File.ReadAllLines(fileName);
        }
    }
}
