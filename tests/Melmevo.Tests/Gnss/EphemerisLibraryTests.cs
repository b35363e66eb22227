using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melmevo.Ephemeris;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.Receiver.Common.Messages;
using Melmevo.Gnss.Receiver.Common.ServerMessages;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    /// <summary>
    /// The library connects to the ephemeris server on the receiver clients' port; a listener on the
    /// loopback address plays the server. Tests on that fixed port share one collection, so they run one at a time.
    /// </summary>
    [Collection("Receiver server port")]
    public class EphemerisLibraryTests
    {
        private const int ServerPort = 49151;

        [Fact]
        public void EphemerisAndSubframeFromServerAreServed()
        {
            byte[] subframe = { 0x8B, 0x00, 0x01, 0x02 };

            using var server = new Server();
            using var library = server.Connect(
                Frame(MessageType.Ephemeris, EphemerisMessage(5, 2200, 7200, 31)),
                Frame(MessageType.SubFrame, new SubFrameMessage { SatIndex = 4, SubframeIndex = 0, SubframeData = subframe, TimeStamp = DateTime.UtcNow }));

            Assert.True(WaitFor(() => library.RequestGpsSubframe(5, 1) != null));
            Assert.Equal(31, library.GpsEphemerides[4].IssueOfDataEphemeris);
            Assert.Equal(subframe, library.RequestGpsSubframe(5, 1));
        }

        // Week 2200 toe 14400 is two-hour slot 2 of the week; an ephemeris of slot 0 arriving after it
        // is rejected, while a later one of slot 2 is kept.
        [Fact]
        public void EphemerisOfOlderSlotIsRejected()
        {
            using var server = new Server();
            using var library = server.Connect(
                Frame(MessageType.Ephemeris, EphemerisMessage(3, 2200, 14400, 1)),
                Frame(MessageType.Ephemeris, EphemerisMessage(7, 2200, 0, 1)),
                Frame(MessageType.Ephemeris, EphemerisMessage(9, 2200, 14400, 1)));

            Assert.True(WaitFor(() => library.GpsEphemerides.ContainsKey(8)));
            Assert.True(library.GpsEphemerides.ContainsKey(2));
            Assert.False(library.GpsEphemerides.ContainsKey(6));
        }

        private static GpsEphemerisMessage EphemerisMessage(int prn, int week, int toe, int iode) => new GpsEphemerisMessage
        {
            Ephemeris = new GpsEphemeris { Id = prn, WeekOfApplicability = week, TimeOfApplicability = toe, IssueOfDataEphemeris = iode },
            TimeStamp = DateTime.UtcNow
        };

        // "$T=", the message type as one digit, the payload length (two bytes), the payload.
        private static byte[] Frame(MessageType type, MessageBase message)
        {
            byte[] payload = message.Serialize();
            var frame = new List<byte>(Encoding.ASCII.GetBytes("$T=" + (int)type));
            frame.AddRange(BitConverter.GetBytes((short)payload.Length));
            frame.AddRange(payload);
            return frame.ToArray();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }

                Thread.Sleep(20);
            }

            return true;
        }

        private sealed class Server : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, ServerPort);
            private TcpClient client;

            public Server()
            {
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
            }

            public EphemerisLibrary Connect(params byte[][] frames)
            {
                var library = new EphemerisLibrary(NullLogger.Instance, new[] { IPAddress.Loopback });
                client = listener.AcceptTcpClient();
                // The library hooks the client's events only after connecting; data sent before is lost.
                WaitFor(() => library.IsInitialised);
                foreach (byte[] frame in frames)
                {
                    client.GetStream().Write(frame, 0, frame.Length);
                }

                return library;
            }

            // Runs after the library is disposed, so its reader sees the connection end, not fail.
            public void Dispose()
            {
                client?.Close();
                listener.Stop();
            }
        }
    }
}
