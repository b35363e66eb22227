using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Web;
using Xunit;

namespace Melmevo.Tests.Web
{
    public class WebTests
    {
        [Fact]
        public void AnonymizeIP_MasksLastFragmentUnlessKnown()
        {
            Assert.Equal("127.0.0.X", "127.0.0.1".AnonymizeIP(null));
            Assert.Equal("fe80:0:0:0:0:0:0:X", "fe80:0:0:0:0:0:0:1".AnonymizeIP(null));
            Assert.Equal("127.0.0.1", "127.0.0.1".AnonymizeIP(new List<string> { "127.0.0.1" }));
        }

        [Fact]
        public void AnonymizeIP_ShortenedIPv6_IsWrittenOutAndMasked()
        {
            Assert.Equal("0:0:0:0:0:0:0:X", "::1".AnonymizeIP(new List<string>()));
        }

        [Fact]
        public void IsHttpResponseSuccessful_GoesThroughGivenProxy()
        {
            // A one-shot proxy on the loopback answers 200 for any request it is sent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Task answer = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(reply, 0, reply.Length);
                    }
                });
                var proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);

                Task<bool> result = NetworkHelper.IsHttpResponseSuccessful("http://probe.melmevo.invalid/", proxy);
                Assert.True(result.Wait(10000) && answer.Wait(10000));
                Assert.True(result.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GetUriForBlob_UsesFileNameOnlyAndLowerCaseContainer()
        {
            var helper = new BlobHelper("UseDevelopmentStorage=true");
            Uri uri = helper.GetUriForBlob("Logs", @"/tmp/data/run1.vbo");
            Assert.Equal("http://127.0.0.1:10000/devstoreaccount1/logs/run1.vbo", uri.ToString());
        }
    }
}
