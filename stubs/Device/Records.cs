// Stand-in for the CobraNet DSP amplifier, which is not rebuilt here: the records it answers with.
using System.Globalization;
using System.Text;

namespace brataVia.DeviceStandIn
{
    /// <summary>Builds the lines the device answers with (the layout HmiResponse reads).</summary>
    internal static class Records
    {
        private const int NameLength = 24;
        private const int ArgumentLength = 10;
        private const int DataPosition = 50;
        private const int MaxValueLength = 150; // so that the record length stays at most 200

        /// <summary>
        /// An HMI record, laid out as HmiResponse reads it: [0] '1'; [1..24] name; [25] number of
        /// arguments; [26..35] and [36..45] the arguments; [46..48] the length without '\n'
        /// (50 + length of the value); [49] ' '; [50..] the value; then '\n'.
        /// The caller makes sure there are at most 2 arguments.
        /// </summary>
        public static string Hmi(string name, string[] arguments, string value)
        {
            if (value.Length > MaxValueLength)
                value = value.Substring(0, MaxValueLength);

            var record = new StringBuilder(DataPosition + value.Length + 1);
            record.Append('1');
            record.Append(Fit(name, NameLength));
            record.Append((char)('0' + arguments.Length));
            record.Append(Fit(arguments.Length > 0 ? arguments[0] : "", ArgumentLength));
            record.Append(Fit(arguments.Length > 1 ? arguments[1] : "", ArgumentLength));
            record.Append((DataPosition + value.Length).ToString("000", CultureInfo.InvariantCulture));
            record.Append(' ');
            record.Append(value);
            record.Append('\n');
            return record.ToString();
        }

        /// <summary>An aux record: '9', the aux command digit, the data, '\n' (e.g. "90192.168.1.20").</summary>
        public static string Aux(char command, string data)
        {
            return "9" + command + data + "\n";
        }

        // Pads with spaces to exactly `length` characters (cutting what is longer).
        private static string Fit(string text, int length)
        {
            return text.Length >= length ? text.Substring(0, length) : text.PadRight(length);
        }
    }
}
