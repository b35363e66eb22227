// Stands in for a VDMS unit (a device), which is not here. A unit is set up with the IP address and
// port of the server that collects its results over WiFi; this stand-in connects to that server on
// 127.0.0.1 and sends test results, each ended as VdmsProtocol says, one after another.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using VTSWifiDataCollector;

namespace VdmsUnit
{
    public static class Program
    {
        /// <summary>
        /// Usage: VdmsUnit [port] [results file] [seconds between results]. Sends each line of the
        /// results file (data/results.txt when not given) to 127.0.0.1:port, then disconnects.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 7001;
            string resultsFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "results.txt");
            double seconds = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 1;
            Send("127.0.0.1", port, File.ReadAllLines(resultsFile), TimeSpan.FromSeconds(seconds));
        }

        /// <summary>Connects to the server and sends the results, waiting <paramref name="interval"/> after each.</summary>
        public static void Send(string host, int port, IEnumerable<string> results, TimeSpan interval)
        {
            using (var client = new TcpClient(host, port))
            using (var stream = client.GetStream())
            {
                foreach (var result in results)
                {
                    var bytes = VdmsProtocol.ResultEncoding.GetBytes(result + VdmsProtocol.ResultTerminator);
                    stream.Write(bytes, 0, bytes.Length);
                    Console.WriteLine("Sent " + result);
                    Thread.Sleep(interval);
                }
            }
        }
    }
}
