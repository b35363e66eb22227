using System;
using System.Net;
using System.Net.Sockets;
using Melmevo.SatGen.APIClient;
using Xunit;
using ZetaIpc.Runtime.Server;

namespace Melmevo.Tests.SatGen
{
    public class SatGenAPIClientTests
    {
        /// <summary>
        /// Test scaffolding, not the simulator: part 149's server needs 143, which is not built, so
        /// this answers on 127.0.0.1 through the stub's server API and keeps the request it got.
        /// </summary>
        private sealed class ScaffoldServer : IDisposable
        {
            private readonly IpcServer server = new IpcServer();
            public string Request;

            public ScaffoldServer(string answer)
            {
                Port = FreePort();
                server.ReceivedRequest += (s, e) => { Request = e.Request; e.Response = answer; e.Handled = true; };
                server.Start(Port);
            }

            public int Port { get; }

            public void Dispose() => server.Stop();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void VerifyWideBandSignalCombination_SendsFlagsAndReturnsServerCount()
        {
            using (var server = new ScaffoldServer("2"))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                Assert.Equal(2, api.VerifyWideBandSignalCombination("983153"));
                Assert.Equal("{\"MessageType\":1,\"Message\":{\"value\":983153}}", server.Request);
            }
        }

        [Fact]
        public void GetAlmanac_SendsConstellationNumberAndDate_ReturnsPath()
        {
            using (var server = new ScaffoldServer("/almanacs/galileo.xml"))
            {
                var api = new SatGenAPIClient();
                api.Initialise(server.Port);

                Assert.Equal("/almanacs/galileo.xml", api.GetAlmanac(ConstellationType.Galileo, new DateTime(2018, 4, 8)));
                Assert.Equal("{\"MessageType\":2,\"Message\":{\"value\":3,\"value2\":\"2018-04-08T00:00:00\"}}", server.Request);
            }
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
