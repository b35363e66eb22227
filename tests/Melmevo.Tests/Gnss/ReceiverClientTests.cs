using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melmevo.Gnss.Receiver.Client;
using Melmevo.Gnss.Receiver.Common.EventArgs;
using Melmevo.Gnss.Receiver.Common.Messages;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    [Collection("Receiver server port")]
    public class ReceiverClientTests
    {
        [Fact]
        public void SubframeFrameSplitAcrossReadsAfterNoiseRaisesTheEvent()
        {
            var listener = new TcpListener(IPAddress.Loopback, 49151);
            listener.Start();
            GpsSubframeReceivedEventArgs received = null;
            var done = new ManualResetEventSlim();
            var client = new TcpMessageClient(NullLogger.Instance, IPAddress.Loopback);
            client.GpsSubframeReceived += (s, e) => { received = e; done.Set(); };
            using (TcpClient server = listener.AcceptTcpClient())
            {
                var time = new DateTime(2024, 3, 5, 12, 0, 6, DateTimeKind.Utc);
                byte[] payload = new SubFrameMessage { SatIndex = 4, SubframeIndex = 3, PageIndex = 17, SubframeData = Enumerable.Range(1, 30).Select(i => (byte)i).ToArray(), TimeStamp = time }.Serialize();
                var frame = new MemoryStream();
                frame.Write(Encoding.ASCII.GetBytes("noise$T0$T=0"), 0, 12);
                frame.Write(BitConverter.GetBytes((short)payload.Length), 0, 2);
                frame.Write(payload, 0, payload.Length);
                byte[] bytes = frame.ToArray();

                NetworkStream stream = server.GetStream();
                stream.Write(bytes, 0, 20);
                stream.Flush();
                Thread.Sleep(100);
                stream.Write(bytes, 20, bytes.Length - 20);

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                client.Dispose();
                Assert.Equal(4, received.SatIndex);
                Assert.Equal(3, received.SubframeIndex);
                Assert.Equal(17, received.PageIndex);
                Assert.Equal(30, received.SubframeData[29]);
                Assert.Equal(time, received.TimeStamp);
            }

            listener.Stop();
        }

        [Fact]
        public void FrameOfUnknownTypeIsSkipped()
        {
            var listener = new TcpListener(IPAddress.Loopback, 49151);
            listener.Start();
            var done = new ManualResetEventSlim();
            var client = new TcpMessageClient(NullLogger.Instance, IPAddress.Loopback);
            client.GpsSubframeReceived += (s, e) => done.Set();
            using (TcpClient server = listener.AcceptTcpClient())
            {
                byte[] payload = new SubFrameMessage { SatIndex = 4, SubframeIndex = 0, SubframeData = new byte[30], TimeStamp = DateTime.UtcNow }.Serialize();
                var frames = new MemoryStream();
                frames.Write(Encoding.ASCII.GetBytes("$T=9"), 0, 4);
                frames.Write(BitConverter.GetBytes((short)3), 0, 2);
                frames.Write(new byte[3], 0, 3);
                frames.Write(Encoding.ASCII.GetBytes("$T=0"), 0, 4);
                frames.Write(BitConverter.GetBytes((short)payload.Length), 0, 2);
                frames.Write(payload, 0, payload.Length);
                server.GetStream().Write(frames.ToArray(), 0, (int)frames.Length);

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                client.Dispose();
            }

            listener.Stop();
        }
    }
}
