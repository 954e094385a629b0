// Stand-in for the CobraNet DSP amplifier, which is not rebuilt here: the console program.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace brataVia.DeviceStandIn
{
    public static class Program
    {
        private const string Usage = "usage: DeviceStandIn [state-file] [--port N]";

        /// <summary>
        /// DeviceStandIn [state-file] [--port N]: serves the device protocol on 127.0.0.1 (port 49152
        /// unless told otherwise) until Ctrl+C, or until it is killed.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = DeviceServer.DefaultPort;
            string stateFile = null;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length
                    && int.TryParse(args[i + 1], NumberStyles.None, CultureInfo.InvariantCulture, out port) && port <= 65535)
                {
                    i++;
                }
                else if (!args[i].StartsWith("-", StringComparison.Ordinal) && stateFile == null)
                {
                    stateFile = args[i];
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            using (var server = new DeviceServer(port))
            {
                if (stateFile != null)
                {
                    try
                    {
                        server.Load(stateFile);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        Console.Error.WriteLine("Cannot read the state file {0}: {1}", stateFile, e.Message);
                        return 1;
                    }
                }

                server.LineReceived += line => Console.WriteLine("<- " + Shorten(line));
                try
                {
                    server.Start();
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine("Cannot listen on 127.0.0.1:{0}: {1}", port, e.Message);
                    return 1;
                }

                Console.WriteLine("Device stand-in listening on 127.0.0.1:{0}{1}", server.Port,
                    stateFile == null ? "" : " (state from " + stateFile + ")");
                Console.WriteLine("Press Ctrl+C to stop.");

                // Only Ctrl+C (or killing it) stops it. It does not read the console: a program started
                // in the background of an interactive shell is stopped by the terminal (SIGTTIN/SIGTTOU)
                // as soon as it reads it or sets it up, and without any input it must keep running.
                // Under Mono, CancelKeyPress sets up the terminal, so there Ctrl+C simply ends the
                // process (which closes the socket).
                var stop = new ManualResetEvent(false);
                if (Type.GetType("Mono.Runtime") == null)
                {
                    Console.CancelKeyPress += (sender, e) =>
                    {
                        e.Cancel = true;
                        stop.Set();
                    };
                }

                stop.WaitOne();
                Console.WriteLine("Stopping.");
            }
            return 0;
        }

        // A received line for the console: control characters shown as '.', long lines cut.
        private static string Shorten(string line)
        {
            var chars = line.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsControl(chars[i]))
                    chars[i] = '.';
            }
            var text = new string(chars);
            return text.Length <= 72 ? text : text.Substring(0, 60) + "... (" + text.Length + " characters)";
        }
    }
}
