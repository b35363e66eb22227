using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Melmevo.SatGen.API;
using Melmevo.SatGen.APIClient;
using Melmevo.Utilities;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The SatGen API job: 113 starts 149's SatGenIPCServer on a port, and 150's client asks it to verify a
    /// LabSat 3 Wideband signal combination or to download an almanac. The server runs here in its own
    /// application domain, whose .config points the almanac downloads at the almanac server stand-in on
    /// 127.0.0.1 (as almanac-servers.config does beside 113).
    /// </summary>
    public class SatGenAPIClientTests
    {
        /// <summary>Starts the server in the application domain it is created in.</summary>
        public sealed class ServerHost : MarshalByRefObject
        {
            private SatGenIPCServer server;

            public void Start(int port) => server = new SatGenIPCServer(port, FakeRLLoggerForIntegrationTest.GetLogger());

            public void Stop() => server?.Dispose();
        }

        private sealed class Server : IDisposable
        {
            private readonly AppDomain domain;
            private readonly ServerHost host;
            private readonly string configFile;

            public Server(int almanacServerPort)
            {
                Port = FreePort();
                configFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
                File.WriteAllText(configFile,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                    $"<add key=\"AlmanacServerUrl\" value=\"http://127.0.0.1:{almanacServerPort}/api/almanacs\" />" +
                    "</appSettings></configuration>");
                var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
                domain = AppDomain.CreateDomain("SatGen IPC server", null, setup);
                host = (ServerHost)domain.CreateInstanceAndUnwrap(typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
                host.Start(Port);
            }

            public int Port { get; }

            public void Dispose()
            {
                host.Stop();
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string DataFolder => Path.Combine(Path.GetDirectoryName(typeof(SatGenAPIClientTests).Assembly.Location), "data");

        /// <summary>
        /// The first commit's own cases (150's IPCTest): the answer is the bits per sample of the LabSat 3
        /// Wideband plan, 0 when refused. 983041 (GPS L1 C/A, Galileo E5a and E5b) takes three channels at three
        /// bits; GPS L2 P, M and C (983153) add a fourth channel as wide as the M code's main lobes, and the
        /// shared sample rate of four channels exceeds the data rate at three bits; 1020541 adds L1 M, L1C,
        /// Galileo E1 C, GLONASS G1 and G2 (G1 beyond the fourth channel is left out); Galileo E5 AltBOC
        /// (5214845) spans more than one channel.
        /// </summary>
        [Theory]
        [InlineData(0ul, 3)]
        [InlineData(1ul, 3)]
        [InlineData(983041ul, 3)]
        [InlineData(983153ul, 2)]
        [InlineData(1020541ul, 2)]
        [InlineData(5214845ul, 0)]
        public void VerifyWideBandSignalCombination_IsAnsweredWithTheBitsPerSampleOfThePlan(ulong flags, int expected)
        {
            using (var server = new Server(FreePort()))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                Assert.Equal(expected, api.VerifyWideBandSignalCombination(flags.ToString()));
            }
        }

        [Fact]
        public void GetAlmanac_ReturnsTheAlmanacFileDownloadedFromTheServer()
        {
            int almanacPort = FreePort();
            var date = new DateTime(2021, 6, 15);
            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SatGen", "Almanacs", "gps", "2021", "2021-06-15.alm");
            File.Delete(expected);
            using (AlmanacServer.Program.Start(almanacPort, DataFolder))
            using (var server = new Server(almanacPort))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                string path = api.GetAlmanac(Melmevo.SatGen.APIClient.ConstellationType.Gps, date);

                Assert.Equal(expected, path);
                Assert.Contains("almanac for PRN-01", File.ReadAllText(path));
            }

            File.Delete(expected);
        }

        [Fact]
        public void Request_WithNoServerListening_Throws()
        {
            var api = new SatGenAPIClient();
            api.Initialise(FreePort());

            Assert.Throws<SocketException>(() => api.VerifyWideBandSignalCombination("1"));
        }
    }
}
