using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Asks an (S)NTP server for the time (RFC 4330) and can set the computer's clock from the answer.
    /// </summary>
    public class SntpClient : IDisposable
    {
        private static readonly DateTime ntpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private UdpClient udpClient;

        /// <summary>
        /// Host name or address of the time server.
        /// </summary>
        public string Server { get; set; } = "time.windows.com";

        public int Port { get; set; } = 123;

        /// <summary>
        /// Receive timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 5000;

        /// <summary>
        /// When true a successful answer sets the system clock (this needs administrator rights).
        /// </summary>
        public bool UpdateLocalDateTime { get; set; }

        public SntpResponse QueryServer()
        {
            try
            {
                if (udpClient == null)
                {
                    udpClient = new UdpClient();
                }

                udpClient.Client.ReceiveTimeout = Timeout;
                var request = new byte[48];
                // LI 0, version 3, mode 3 (client).
                request[0] = 0x1B;
                var originate = DateTime.UtcNow;
                WriteTimestamp(request, 40, originate);
                udpClient.Send(request, request.Length, Server, Port);

                IPEndPoint remote = null;
                var reply = udpClient.Receive(ref remote);
                var destination = DateTime.UtcNow;
                // A reply must be a server (4) or broadcast (5) packet with a transmit time set.
                int mode = reply.Length >= 48 ? reply[0] & 0x07 : 0;
                if (mode != 4 && mode != 5 || ReadTimestamp(reply, 40) == ntpEpoch)
                {
                    return new SntpResponse(false);
                }

                // Clock offset = ((T2 - T1) + (T3 - T4)) / 2.
                var received = ReadTimestamp(reply, 32);
                var transmitted = ReadTimestamp(reply, 40);
                var offset = TimeSpan.FromTicks(((received - originate) + (transmitted - destination)).Ticks / 2);
                if (UpdateLocalDateTime && !SetSystemClock(DateTime.UtcNow + offset))
                {
                    return new SntpResponse(false);
                }

                return new SntpResponse(true);
            }
            catch (SocketException)
            {
                return new SntpResponse(false);
            }
        }

        public void Dispose()
        {
            udpClient?.Close();
            udpClient = null;
        }

        private static DateTime ReadTimestamp(byte[] packet, int offset)
        {
            ulong seconds = (ulong)packet[offset] << 24 | (ulong)packet[offset + 1] << 16 | (ulong)packet[offset + 2] << 8 | packet[offset + 3];
            ulong fraction = (ulong)packet[offset + 4] << 24 | (ulong)packet[offset + 5] << 16 | (ulong)packet[offset + 6] << 8 | packet[offset + 7];
            return ntpEpoch.AddTicks((long)seconds * TimeSpan.TicksPerSecond + (long)(fraction * TimeSpan.TicksPerSecond >> 32));
        }

        private static void WriteTimestamp(byte[] packet, int offset, DateTime time)
        {
            long ticks = (time - ntpEpoch).Ticks;
            ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                packet[offset + i] = (byte)(seconds >> (24 - 8 * i));
                packet[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }

        private static bool SetSystemClock(DateTime utc)
        {
            var time = new SystemTime
            {
                Year = (ushort)utc.Year,
                Month = (ushort)utc.Month,
                DayOfWeek = (ushort)utc.DayOfWeek,
                Day = (ushort)utc.Day,
                Hour = (ushort)utc.Hour,
                Minute = (ushort)utc.Minute,
                Second = (ushort)utc.Second,
                Milliseconds = (ushort)utc.Millisecond
            };
            return SetSystemTime(ref time);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SystemTime time);

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }
    }
}
