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

        private static ulong Bits(params Melmevo.Gnss.SignalType[] signals)
        {
            ulong bits = 0;
            foreach (var signal in signals)
            {
                bits |= (ulong)signal;
            }

            return bits;
        }

        [Fact]
        public void VerifyWideBandSignalCombination_GoodCombination_IsAnsweredWithItsBitsPerSample()
        {
            using (var server = new Server(FreePort()))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                // GPS L1 C/A and Galileo E1 share the L1 band: one channel at three bits.
                ulong flags = Bits(Melmevo.Gnss.SignalType.GpsL1CA, Melmevo.Gnss.SignalType.MT_GAL_E1);
                Assert.Equal(3, api.VerifyWideBandSignalCombination(flags.ToString()));
            }
        }

        [Fact]
        public void VerifyWideBandSignalCombination_RefusedCombination_IsAnsweredWithZero()
        {
            using (var server = new Server(FreePort()))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                // L5, L2, E6, L1 and GLONASS G1 are too far apart to share channels: five channels, one too many.
                ulong flags = Bits(Melmevo.Gnss.SignalType.GpsL5, Melmevo.Gnss.SignalType.GpsL2C, Melmevo.Gnss.SignalType.GalE6BC,
                    Melmevo.Gnss.SignalType.GpsL1CA, Melmevo.Gnss.SignalType.G1_CA);
                Assert.Equal(0, api.VerifyWideBandSignalCombination(flags.ToString()));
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
