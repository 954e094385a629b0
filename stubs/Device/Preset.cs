// Stand-in for the CobraNet DSP amplifier, which is not rebuilt here: reading a stored preset.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace brataVia.DeviceStandIn
{
    /// <summary>
    /// Reads the preset text that DspProcessor.SendDspPreset builds, page by page of 256 characters:
    /// <list type="bullet">
    /// <item>page 0, the header: [0..4) number of DSP entries, [4..8) size of the algo part,
    /// [8..12) number of settings, [12..18) "preset", then more fields and '0' padding;</item>
    /// <item>the DSP part: one entry of 16 hex digits per register (8 for the HMI address,
    /// 8 for the 32-bit value), padded with '0' to whole pages (no page at all when there are no entries);</item>
    /// <item>the algo part: '\b' characters, as many as the header says: skipped;</item>
    /// <item>the settings part (DspProcessor.DumpAmpSettings): slots of 32 characters,
    /// "name args value" + '\t' + '0' padding;</item>
    /// <item>then padding and the attenuation / RS-485 tail, which the stand-in ignores.</item>
    /// </list>
    /// </summary>
    internal static class Preset
    {
        public const int PageSize = 256;

        private const int EntrySize = 16;
        private const int SlotSize = 32;

        // Common.GetHmiAddress: offset + 483328 for RW registers, offset + 499712 for RO ones.
        private const uint RwBase = 483328;
        private const uint RoBase = 499712;
        private const uint OffsetLimit = 16384; // offsets are below 16384 (brataVia.dspcfg)

        /// <summary>
        /// The writes that a preset carries, in order: (key, value), e.g. ("controlRWValue 812", "8388608")
        /// or ("txBundle 0", "5"). Null when the text is not a preset (no "preset" in its header).
        /// Entries or slots that can't be read are skipped.
        /// </summary>
        public static List<KeyValuePair<string, string>> Read(string text)
        {
            if (text.Length < 18 || text.Substring(12, 6) != "preset")
                return null;

            int entryCount, algoSize, settingCount;
            if (!TryNumber(text.Substring(0, 4), out entryCount)
                || !TryNumber(text.Substring(4, 4), out algoSize)
                || !TryNumber(text.Substring(8, 4), out settingCount))
                return null;

            var writes = new List<KeyValuePair<string, string>>();

            // The DSP part starts on page 1.
            int position = PageSize;
            for (int i = 0; i < entryCount; i++, position += EntrySize)
            {
                if (position + EntrySize > text.Length)
                    break;

                uint address, value;
                if (!TryHex(text.Substring(position, 8), out address) || !TryHex(text.Substring(position + 8, 8), out value))
                    continue;

                string key = RegisterKey(address);
                if (key != null)
                    writes.Add(new KeyValuePair<string, string>(key, unchecked((int)value).ToString(CultureInfo.InvariantCulture)));
            }

            // Skip the DSP part (rounded up to whole pages) and the algo part.
            int dspSize = entryCount * EntrySize;
            position = PageSize + (dspSize + PageSize - 1) / PageSize * PageSize + algoSize;

            // The settings: a slot is 32 characters, or longer when its text and '\t' did not fit in 32.
            for (int i = 0; i < settingCount && position < text.Length; i++)
            {
                int tab = text.IndexOf('\t', position);
                if (tab < 0)
                    break;

                string[] words = DeviceServer.Words(text.Substring(position, tab - position));
                position += Math.Max(SlotSize, tab - position + 1);

                if (words.Length < 2 || words.Length > 4)
                    continue;
                string key = string.Join(" ", words, 0, words.Length - 1);
                writes.Add(new KeyValuePair<string, string>(key, words[words.Length - 1]));
            }

            return writes;
        }

        // "controlRWValue n" / "controlROValue n" for an HMI address, or null if it is neither.
        private static string RegisterKey(uint address)
        {
            if (address >= RwBase && address < RwBase + OffsetLimit)
                return "controlRWValue " + (address - RwBase).ToString(CultureInfo.InvariantCulture);
            if (address >= RoBase && address < RoBase + OffsetLimit)
                return "controlROValue " + (address - RoBase).ToString(CultureInfo.InvariantCulture);
            return null;
        }

        private static bool TryNumber(string text, out int number)
        {
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }

        private static bool TryHex(string text, out uint number)
        {
            return uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number);
        }
    }
}
