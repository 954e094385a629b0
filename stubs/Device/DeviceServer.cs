// Stand-in for the CobraNet DSP amplifier, which is not rebuilt here: the TCP server and its state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace brataVia.DeviceStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers the device protocol, one client at a time, on a background thread.
    /// Nothing is canned: it answers only with what it was given (<see cref="Load"/>, <see cref="Set"/>)
    /// or what a client wrote. A key nobody set reads as "0".
    /// </summary>
    public sealed class DeviceServer : IDisposable
    {
        public const int DefaultPort = 49152;

        // The state: named variables and registers ("sysDescr", "rxSubMap 3 5", "controlRWValue 812",
        // "aux0", ...), the preset pages (preset number -> page number -> page), and the lines received.
        private readonly object mStateLock = new object();
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<int, SortedDictionary<int, string>> mPresets = new Dictionary<int, SortedDictionary<int, string>>();
        private readonly List<string> mReceived = new List<string>();

        // The network side.
        private readonly object mNetLock = new object();
        private TcpListener mListener;
        private TcpClient mClient;
        private Thread mThread;
        private volatile bool mRunning;
        private int mPort;

        public DeviceServer(int port = DefaultPort)
        {
            mPort = port;
        }

        /// <summary>The port it listens on (once started, the real one, also when it was given 0).</summary>
        public int Port
        {
            get { return mPort; }
        }

        /// <summary>Raised on the server thread after each line from the client has been handled and answered.</summary>
        public event Action<string> LineReceived;

        /// <summary>A copy of the lines received and handled so far, in order, without '\n', '\r' and '\0'.</summary>
        public IList<string> Received
        {
            get
            {
                lock (mStateLock)
                    return mReceived.ToList().AsReadOnly();
            }
        }

        public void ClearReceived()
        {
            lock (mStateLock)
                mReceived.Clear();
        }

        /// <summary>
        /// Reads a state file: lines "name[ args]=value", e.g. "sysDescr=4x485x16 Monitor",
        /// "controlROValue 812=1234567", "aux0=10.0.0.5". Blank lines and lines starting with '#' are skipped,
        /// and so are lines without '='.
        /// </summary>
        public void Load(string stateFile)
        {
            foreach (var rawLine in File.ReadAllLines(stateFile, Encoding.UTF8))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;

                int equals = line.IndexOf('=');
                if (equals <= 0)
                    continue;

                Set(line.Substring(0, equals), line.Substring(equals + 1).Trim());
            }
        }

        /// <summary>Sets a value, as a state file line "name=value" does: Set("rxStatus 3", "1").</summary>
        public void Set(string name, string value)
        {
            var key = Key(name);
            if (key.Length == 0)
                throw new ArgumentException("A name is needed.", "name");

            // A value is sent back on one line: no line breaks in it.
            value = (value ?? "").Replace('\r', ' ').Replace('\n', ' ').Replace('\0', ' ');

            lock (mStateLock)
                mValues[key] = value;
        }

        /// <summary>The value the device holds for a key ("sysDescr", "controlRWValue 812", "aux0", ...): "0" if never set.</summary>
        public string Get(string key)
        {
            key = Key(key);
            lock (mStateLock)
            {
                string value;
                return mValues.TryGetValue(key, out value) ? value : "0";
            }
        }

        /// <summary>Starts listening on 127.0.0.1 on a background thread.</summary>
        public void Start()
        {
            lock (mNetLock)
            {
                if (mThread != null)
                    throw new InvalidOperationException("The device stand-in is already running.");

                var listener = new TcpListener(IPAddress.Loopback, mPort);
                // On Linux, lets a new server take the port while old connections sit in TIME_WAIT
                // (there it does not let two servers listen on the same port).
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();

                mListener = listener;
                mPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                mRunning = true;
                mThread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "Device stand-in" };
                mThread.Start();
            }
        }

        /// <summary>Closes the listener and the client, and waits (briefly) for the server thread to end.</summary>
        public void Stop()
        {
            Thread thread;
            lock (mNetLock)
            {
                mRunning = false;
                if (mListener != null)
                {
                    mListener.Stop();
                    mListener = null;
                }
                CloseClient();
                thread = mThread;
                mThread = null;
            }

            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        // Splits on spaces and tabs, dropping empty words.
        internal static string[] Words(string text)
        {
            return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // A key is the name and its arguments, separated by single spaces: "rxSubMap 3 5".
        private static string Key(string text)
        {
            return string.Join(" ", Words(text ?? ""));
        }

        #region network

        private void Serve(TcpListener listener)
        {
            while (mRunning)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    continue; // Stop() ends the loop through mRunning
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (InvalidOperationException)
                {
                    break;
                }

                lock (mNetLock)
                {
                    if (!mRunning)
                    {
                        client.Close();
                        break;
                    }
                    mClient = client;
                }

                try
                {
                    ServeClient(client);
                }
                catch (Exception)
                {
                    // The client went away (or Stop() closed it): wait for the next one.
                }
                finally
                {
                    lock (mNetLock)
                    {
                        if (mClient == client)
                            CloseClient();
                    }
                    client.Close();
                }
            }
        }

        private void CloseClient()
        {
            if (mClient == null)
                return;
            try
            {
                mClient.Client.Shutdown(SocketShutdown.Both); // wakes up a blocked Read
            }
            catch (Exception)
            {
                // already closed
            }
            mClient.Close();
            mClient = null;
        }

        // Reads the client's bytes, cuts them into lines at '\n' (a line may come in pieces, or
        // several in one read), and answers each line.
        private void ServeClient(TcpClient client)
        {
            var stream = client.GetStream();
            var decoder = Encoding.UTF8.GetDecoder();
            var bytes = new byte[8192];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
            var line = new StringBuilder();

            while (mRunning)
            {
                int byteCount = stream.Read(bytes, 0, bytes.Length);
                if (byteCount <= 0)
                    return;

                int charCount = decoder.GetChars(bytes, 0, byteCount, chars, 0);
                for (int i = 0; i < charCount; i++)
                {
                    char c = chars[i];
                    if (c == '\n')
                    {
                        var text = line.ToString();
                        line.Clear();
                        Answer(stream, text);
                    }
                    else if (c != '\r' && c != '\0')
                    {
                        line.Append(c);
                    }
                }
            }
        }

        // Handles a line, then lists it in Received, then answers it: once a line shows in Received
        // (or its answer arrives), what it does to the state is done.
        private void Answer(NetworkStream stream, string line)
        {
            string answer;
            try
            {
                answer = Handle(line);
            }
            catch (Exception)
            {
                answer = ""; // a line it can't read is ignored
            }

            lock (mStateLock)
            {
                mReceived.Add(line);
            }

            if (answer.Length > 0)
            {
                var bytes = Encoding.UTF8.GetBytes(answer);
                stream.Write(bytes, 0, bytes.Length);
            }

            var handler = LineReceived;
            if (handler != null)
                handler(line);
        }

        #endregion

        #region commands

        // One command line in, the text to answer out ("" for no answer).
        private string Handle(string line)
        {
            if (line.StartsWith("10", StringComparison.Ordinal))
                return Read(line.Substring(2));
            if (line.StartsWith("11", StringComparison.Ordinal))
                return Write(line.Substring(2));
            if (line.StartsWith("3", StringComparison.Ordinal))
                return StorePresetPages(line.Substring(1));
            if (line.StartsWith("40", StringComparison.Ordinal))
                return ApplyPreset(line.Substring(2));
            if (line.StartsWith("6", StringComparison.Ordinal))
                return CobraNetGroup(line.Substring(1));
            if (line.StartsWith("900", StringComparison.Ordinal))
                return Aux(line.Substring(3));

            // "7" (disconnect: the client closes the connection) and anything else: no answer.
            return "";
        }

        // "10name[ args]": answer with the current value.
        private string Read(string text)
        {
            var words = Words(text);
            if (words.Length < 1 || words.Length > 3)
                return "";

            return Record(words, Get(string.Join(" ", words)));
        }

        // "11name[ args] value": store the value (the last word) and answer with it.
        private string Write(string text)
        {
            var words = Words(text);
            if (words.Length < 2 || words.Length > 4)
                return "";

            var keyWords = words.Take(words.Length - 1).ToArray();
            var value = Store(string.Join(" ", keyWords), words[words.Length - 1]);
            return Record(keyWords, value);
        }

        // Stores a written value and returns what is stored. ipMonCurrentIP and ipMonStaticIP carry
        // the number that CobraNetDataView.UpdateIpAddress packs: the four address bytes,
        // little-endian (the lowest byte is the first number of the address): stored as "a.b.c.d".
        private string Store(string key, string value)
        {
            long packed;
            if ((key == "ipMonCurrentIP" || key == "ipMonStaticIP")
                && long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out packed))
            {
                value = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                    packed & 0xff, (packed >> 8) & 0xff, (packed >> 16) & 0xff, (packed >> 24) & 0xff);
            }

            Set(key, value);
            return value;
        }

        // The HMI record of a key given as words (name, then up to 2 arguments).
        private static string Record(string[] keyWords, string value)
        {
            return Records.Hmi(keyWords[0], keyWords.Skip(1).ToArray(), value);
        }

        // "3PPOOOCCC" + CCC pages of 256 characters: pages OOO, OOO+1, ... of preset PP (1-4).
        private string StorePresetPages(string text)
        {
            int presetNumber, firstPage, pageCount;
            if (text.Length < 8
                || !TryNumber(text.Substring(0, 2), out presetNumber)
                || !TryNumber(text.Substring(2, 3), out firstPage)
                || !TryNumber(text.Substring(5, 3), out pageCount)
                || presetNumber < 1 || presetNumber > 4)
                return "";

            var data = text.Substring(8);
            lock (mStateLock)
            {
                SortedDictionary<int, string> pages;
                if (!mPresets.TryGetValue(presetNumber, out pages))
                    mPresets[presetNumber] = pages = new SortedDictionary<int, string>();

                for (int i = 0; i < pageCount && i * Preset.PageSize < data.Length; i++)
                {
                    int start = i * Preset.PageSize;
                    pages[firstPage + i] = data.Substring(start, Math.Min(Preset.PageSize, data.Length - start));
                }
            }
            return "";
        }

        // "40n": applies preset n: each register entry and each named setting in it is written.
        private string ApplyPreset(string text)
        {
            int presetNumber;
            if (text.Length != 1 || !TryNumber(text, out presetNumber) || presetNumber < 1 || presetNumber > 4)
                return "";

            // The pages in order; a page never sent (or sent short) reads as '0's.
            var preset = new StringBuilder();
            lock (mStateLock)
            {
                SortedDictionary<int, string> pages;
                if (!mPresets.TryGetValue(presetNumber, out pages) || pages.Count == 0)
                    return "";

                int lastPage = pages.Keys.Last();
                for (int page = 0; page <= lastPage; page++)
                {
                    string content;
                    pages.TryGetValue(page, out content);
                    preset.Append((content ?? "").PadRight(Preset.PageSize, '0'));
                }
            }

            var writes = Preset.Read(preset.ToString());
            if (writes == null)
                return "";

            foreach (var write in writes)
                Store(write.Key, write.Value);
            return "";
        }

        // "6n": the HMI records of a CobraNet group: 0 status, 1 receivers, 2 transmitters, 3 all.
        private string CobraNetGroup(string text)
        {
            var keys = new List<string>();
            switch (text)
            {
                case "0":
                    keys.Add("conductorStatus");
                    keys.Add("linkStatus");
                    break;
                case "1":
                    AddReceivers(keys);
                    break;
                case "2":
                    AddTransmitters(keys);
                    break;
                case "3":
                    AddReceivers(keys);
                    AddTransmitters(keys);
                    keys.Add("modeRateControl");
                    keys.Add("conductorPriority");
                    break;
                default:
                    return "";
            }

            var answer = new StringBuilder();
            foreach (var key in keys)
                answer.Append(Record(Words(key), Get(key)));
            return answer.ToString();
        }

        // Receivers 0-7: rxBundle n, rxPriority n, rxSubMap n 0 ... rxSubMap n 7.
        private static void AddReceivers(List<string> keys)
        {
            for (int n = 0; n < 8; n++)
            {
                keys.Add("rxBundle " + n);
                keys.Add("rxPriority " + n);
                for (int m = 0; m < 8; m++)
                    keys.Add("rxSubMap " + n + " " + m);
            }
        }

        // Transmitters 0-3: txBundle n, txPriority n, txUnicastMode n, txMaxUnicast n, txSubCount n,
        // txSubFormat n 0, txSubMap n 0 ... txSubMap n 7.
        private static void AddTransmitters(List<string> keys)
        {
            for (int n = 0; n < 4; n++)
            {
                keys.Add("txBundle " + n);
                keys.Add("txPriority " + n);
                keys.Add("txUnicastMode " + n);
                keys.Add("txMaxUnicast " + n);
                keys.Add("txSubCount " + n);
                keys.Add("txSubFormat " + n + " 0");
                for (int m = 0; m < 8; m++)
                    keys.Add("txSubMap " + n + " " + m);
            }
        }

        // "900c[data]": 0 answers the Ethernet IP ("aux0"), 1 the Ethernet MAC ("aux1"),
        // 5 sets the Ethernet IP from "a b c d" and answers it as aux 0.
        private string Aux(string text)
        {
            if (text.Length == 0)
                return "";

            switch (text[0])
            {
                case '0':
                    return Records.Aux('0', Get("aux0"));
                case '1':
                    return Records.Aux('1', Get("aux1"));
                case '5':
                    var numbers = Words(text.Substring(1));
                    if (numbers.Length != 4)
                        return "";
                    var octets = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        if (!byte.TryParse(numbers[i], NumberStyles.None, CultureInfo.InvariantCulture, out octets[i]))
                            return "";
                    }
                    var address = string.Join(".", octets.Select(o => o.ToString(CultureInfo.InvariantCulture)));
                    Set("aux0", address);
                    return Records.Aux('0', address);
                default:
                    return "";
            }
        }

        private static bool TryNumber(string text, out int number)
        {
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }

        #endregion
    }
}
