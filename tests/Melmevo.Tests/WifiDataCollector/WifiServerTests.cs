using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VTSWifiDataCollector;
using Xunit;

namespace Melmevo.Tests.WifiDataCollector
{
    // Results from the VDMS unit stand-in, received by the main window's server and written as reports.
    public class WifiServerTests : IDisposable
    {
        private const string Result = "JT123/45,x:GPSTIME,10.15.30:GPSDATE,03/14/2024:VDMS,2.1:OPERATOR,Ann:TPMS,PASS,[210,OK],[211,OK],[209,OK],[212,OK]:CLEARVISION,PASS,1.5:CENTRELINE,PASS,3,1,0.2,[5m/s,2m/s],1,2,3,4,5,6:SETTINGS,[1,2],[3],[0,1,2,3,4,0.5m/s,0.6m/s]";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "wifi-server-" + Guid.NewGuid().ToString("N"));
        private readonly MainWindowViewModel viewModel = new MainWindowViewModel();
        private readonly int port;

        public WifiServerTests()
        {
            Directory.CreateDirectory(folder);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            viewModel.ServerAddress = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            viewModel.ServerPort = port;
            viewModel.OutputFolder = folder;
            viewModel.OutputFilenameFormat = "{VIN}";
        }

        public void Dispose()
        {
            viewModel.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>Connects, lets the VDMS unit stand-in send the results and waits until the last one is written.</summary>
        private void ReceiveFromUnit(params string[] results)
        {
            viewModel.Connect();
            Assert.True(viewModel.IsConnected, viewModel.StatusMessage);
            VdmsUnit.Program.Send("127.0.0.1", port, results, TimeSpan.Zero);
            var waited = Stopwatch.StartNew();
            while (viewModel.LastResult == null && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }

            Assert.NotNull(viewModel.LastResult);
        }

        /// <summary>The CSV columns are separated by the culture's list separator, and the server writes on threads of its own.</summary>
        private static string ListSeparatorOfNewThreads()
        {
            string separator = null;
            var thread = new Thread(() => separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            thread.Start();
            thread.Join();
            return separator;
        }

        [Fact]
        public void ResultFromUnit_WrittenAsCsvReport()
        {
            viewModel.OutputFileType = OutputFileType.Csv;

            ReceiveFromUnit(Result);

            var lines = File.ReadAllLines(Path.Combine(folder, "JT123_45.CSV"), Encoding.UTF8);
            var headers = lines[0].Split(new[] { ListSeparatorOfNewThreads() }, StringSplitOptions.None);
            var values = lines[1].Split(new[] { ListSeparatorOfNewThreads() }, StringSplitOptions.None);
            Assert.Equal("JT123/45", values[Array.IndexOf(headers, "VinCode")]);
            Assert.Equal("PASS", values[Array.IndexOf(headers, "TPMS (result string)")]);
            Assert.Equal("JT123/45", viewModel.LastResult.VinNumber);
        }

        [Fact]
        public void ResultFromUnit_WrittenAsTsvReport()
        {
            viewModel.OutputFileType = OutputFileType.Tsv;
            viewModel.Drabetix.DrabetixTestNumber = "02";

            ReceiveFromUnit(Result);

            var lines = File.ReadAllText(Path.Combine(folder, "JT123_45.tsv"), Encoding.GetEncoding("shift-jis")).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(viewModel.Drabetix.SelectedFileFormat + "02", lines[1]);
            var headers = lines[3].Split('\t');
            var values = lines[6].Split('\t');
            Assert.Equal("JT123/45", values[Array.IndexOf(headers, "車台番号")]);
            Assert.Equal("PASS", values[Array.IndexOf(headers, "TMPS(result string)")]);
        }

        [Fact]
        public void EmptyAndMalformedResults_LoggedWithoutReport_AndTheNextResultIsStillWritten()
        {
            viewModel.OutputFileType = OutputFileType.Csv;

            ReceiveFromUnit(string.Empty, "JT9:GPSTIME", Result);

            Assert.Equal(2, viewModel.ExceptionLog.Count);
            Assert.Equal(new[] { Path.Combine(folder, "JT123_45.CSV") }, Directory.GetFiles(folder));
        }
    }
}
