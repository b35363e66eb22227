using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Melmevo.Comms.Serial.ComPort;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The VBOX unit stand-in's pseudo-terminal, spoken over by the tests where the program's port
    /// would. Mono's SerialPort sets modem lines that a pseudo-terminal does not have, so the line
    /// is opened as a plain file, raw already, and a thread queues the bytes that come. The thread
    /// reads through a stream of its own: a FileStream is not safe across threads, and Mono's read
    /// flushes the write buffer, where a request of up to 8 bytes waits, so it could go out twice.
    /// </summary>
    public sealed class StandInLine : IDisposable
    {
        private readonly FileStream line;
        private readonly FileStream input;
        private readonly BlockingCollection<byte> received = new BlockingCollection<byte>();

        public StandInLine(string portName, int bufferSize = 512)
        {
            line = new FileStream(portName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            input = new FileStream(portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            new Thread(() =>
            {
                var buffer = new byte[bufferSize];
                try
                {
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            received.Add(buffer[i]);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Forgets the bytes received and not read.</summary>
        public void Drain()
        {
            while (received.TryTake(out _))
            {
            }
        }

        /// <summary>Forgets the bytes received and not read, then sends the bytes given.</summary>
        public void Write(byte[] bytes)
        {
            Drain();
            line.Write(bytes, 0, bytes.Length);
            line.Flush();
        }

        /// <summary>The bytes that came within the time (ms), taken while <paramref name="more"/> asks for more.</summary>
        public List<byte> Receive(Func<List<byte>, bool> more, int timeOut = 10000)
        {
            var bytes = new List<byte>();
            var end = DateTime.Now.AddMilliseconds(timeOut);
            while (more(bytes) && received.TryTake(out byte b, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                bytes.Add(b);
            }
            return bytes;
        }

        /// <summary>The bytes that came within the time (ms), up to the count given.</summary>
        public List<byte> Receive(int count, int timeOut = 10000) => Receive(bytes => bytes.Count < count, timeOut);

        /// <summary>Sends the request and gives the reply, up to the length given.</summary>
        public byte[] Send(byte[] request, int replyLength, int timeOut = 10000)
        {
            Write(request);
            return Receive(replyLength, timeOut).ToArray();
        }

        /// <summary>Sends the request and gives the reply: its header, the body whose length the header gives, and the checksum.</summary>
        public List<byte> Exchange(byte[] request, int headerLength, Func<List<byte>, int> bodyLength)
        {
            Write(request);
            return Receive(reply => reply.Count < headerLength || reply.Count < headerLength + bodyLength(reply) + 2);
        }

        /// <summary>An API reply's body as the port's API reads it (not ok when none came).</summary>
        public static (bool ok, List<byte> data) ApiReply(List<byte> reply) =>
            reply.Count >= StrProtocol.ReplyHeaderLength && StandardProtocol.IsAck(reply)
                ? (true, reply.Skip(StrProtocol.ReplyHeaderLength).Take(reply.Count - StrProtocol.ReplyHeaderLength - 2).ToList())
                : (false, new List<byte>());

        public void Dispose()
        {
            line.Dispose();
            input.Dispose();
        }
    }
}
