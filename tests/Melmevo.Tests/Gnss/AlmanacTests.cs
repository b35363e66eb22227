using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Melmevo.Almanacs;
using Melmevo.Gnss;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    public class AlmanacTests
    {
        /// <summary>The application's almanac server downloader, pointed at the local stand-in.</summary>
        private class LocalServerDownloader : AlmanacServerDownloader
        {
            private readonly int port;

            public LocalServerDownloader(int port) => this.port = port;

            protected override string BaseUrl => $"http://127.0.0.1:{this.port}/api/almanacs";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string DataFolder => Path.Combine(Path.GetDirectoryName(typeof(AlmanacTests).Assembly.Location), "data");

        [Fact]
        public void GpsAlmanacIsDownloadedAndStored()
        {
            int port = FreePort();
            var date = new DateTime(2024, 3, 5);
            using (AlmanacServer.Program.Start(port, DataFolder))
            {
                var library = new AlmanacLibrary(new LocalServerDownloader(port), AlmanacLocalStorageOptions.UserTemp);
                string path = library.GetAlmanac(ConstellationType.GPS, date, forceDownload: true);

                Assert.Equal(Path.Combine(library.GetGpsFolder(date), "2024-03-05.alm"), path);
                string text = File.ReadAllText(path);
                // 2024-03-05 is in GPS week 2304 (256 modulo 1024), day 2: time of applicability 172032 s.
                Assert.Contains("Week 256 almanac for PRN-01", text);
                Assert.Contains("Time of Applicability(s):  172032.0000", text);
                File.Delete(path);
            }
        }

        [Fact]
        public void AlmanacTheServerLacksGivesNullAndLeavesNoFile()
        {
            int port = FreePort();
            var date = new DateTime(2024, 3, 5);
            string emptyData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            using (AlmanacServer.Program.Start(port, emptyData))
            {
                var library = new AlmanacLibrary(new LocalServerDownloader(port), AlmanacLocalStorageOptions.UserTemp);
                Assert.Null(library.GetAlmanac(ConstellationType.Galileo, date, forceDownload: true));
                Assert.False(File.Exists(Path.Combine(library.GetGalileoFolder(date), "2024-03-05.xml")));
            }

            Directory.Delete(emptyData);
        }

        // BeiDou almanacs before April 2017 exist for a few fixed dates only: early 2016 maps to 10 June 2015.
        [Fact]
        public void EarlyBeiDouAlmanacIsTheFixedDatesAlmanac()
        {
            int port = FreePort();
            var fixedDate = new DateTime(2015, 6, 10);
            using (AlmanacServer.Program.Start(port, DataFolder))
            {
                var library = new AlmanacLibrary(new LocalServerDownloader(port), AlmanacLocalStorageOptions.UserTemp);
                string path = library.GetAlmanac(ConstellationType.BeiDou, new DateTime(2016, 1, 10), forceDownload: true);

                Assert.Equal(Path.Combine(library.GetBeiDouFolder(fixedDate), "2015-06-10.alm"), path);
                File.Delete(path);
            }
        }

        [Fact]
        public void GpsAlmanacIsDownloadedUnderAThaiCulture()
        {
            int port = FreePort();
            var date = new DateTime(2024, 3, 5);
            CultureInfo culture = CultureInfo.CurrentCulture;
            using (AlmanacServer.Program.Start(port, DataFolder))
            {
                try
                {
                    // th-TH counts years in the Buddhist era (2567 for 2024).
                    CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                    var library = new AlmanacLibrary(new LocalServerDownloader(port), AlmanacLocalStorageOptions.UserTemp);
                    string path = library.GetAlmanac(ConstellationType.GPS, date, forceDownload: true);

                    Assert.Equal(Path.Combine(library.GetGpsFolder(date), "2024-03-05.alm"), path);
                    File.Delete(path);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }
    }
}
