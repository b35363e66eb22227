/*
 * Connects over TCP to the given address on a fixed port and appends each chunk read from the
 * socket to the inherited shared byte buffer, under its lock, until disposal or the remote side
 * closes. The constructor starts this reader and the inherited ProcessMessagesInQueue as two
 * background tasks, which share BytesReceivedBuffer, BytesInBuffer and BytesReceivedBufferLock.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.Gnss.Receiver.Client
{
    public class TcpMessageClient : MessageClientBase, IDisposable
    {
        private readonly IPAddress ipAddress;
        protected bool SkipProcessingMessages;

        protected long totalbytesreceived { get; private set; }

        public TcpMessageClient(ILogger logger, IPAddress ipAddress) : base(logger)
        {
            this.ipAddress = ipAddress;
            // Both loops start before the constructor returns, so callers get an object that is
            // already connecting and reading.
            Task.Run(QueueTcpMessages);
            Task.Run(ProcessMessagesInQueue);
        }

        private async void QueueTcpMessages()
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = $"{GetType()}_QueueMessages";
            IPEndPoint tcpEndPoint = new IPEndPoint(ipAddress, 49151);
            using TcpClient tcpClient = new TcpClient();


            NetworkStream? stream = null;
            Exception? ex = null;

            try
            {
                await tcpClient.ConnectAsync(tcpEndPoint);
                stream = tcpClient.GetStream();
                // The buffer is reused for every read, and each Read fills it from index 0, so
                // only its first bytesReceived bytes are valid.
                var buffer = new byte[17520000];
                int bytesReceived;
                while (!disposedValue)
                {
                    bytesReceived = stream.Read(buffer);
                    // A zero-byte read means the remote side closed the connection, which ends the
                    // loop.
                    if (bytesReceived == 0)
                        break;
                    // Bytes are counted even when skipped.
                    totalbytesreceived += bytesReceived;
                    if (SkipProcessingMessages)
                    {
                        await stream.FlushAsync();
                        continue;
                    }

                    // This polls every 20 ms until the chunk fits. For example, with a buffer
                    // length of 1000, BytesInBuffer at 900 and 150 new bytes, 1050 > 1000, so it
                    // waits until BytesInBuffer drops to 850 or below.
                    while (BytesInBuffer + bytesReceived > BytesReceivedBuffer.Length)
                        Thread.Sleep(20);

                    lock (BytesReceivedBufferLock)
                    {
                        buffer.Take(bytesReceived)
                              .ToList()
                              .CopyTo(0, BytesReceivedBuffer, BytesInBuffer, bytesReceived);
                        // The offset grows only after the copy, so the next chunk is appended
                        // directly after this one.
                        BytesInBuffer += bytesReceived;
                    }
                }
            }
            catch (Exception exc)
            {
                ex = exc;
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
            // Logs only after the stream is disposed, keeping the original exception.
            if (ex != null)
                Logger.LogError(ex, "TCP message queue for {IpAddress} stopped", ipAddress);
        }
    }
}
