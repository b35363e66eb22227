using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// The link state and the pacing thread of the TCP sender. Send only writes while queueSize holds enough
/// credit; the worker thread (Run) grants that credit at the device's play rate, bytesPerSecond, in steps of
/// bytesPerChunk, so the device's buffer is fed no faster than it plays.
/// </summary>
internal sealed partial class TcpSender
{
    /// <summary>The most credit held at once, so a pause in sending does not turn into a burst.</summary>
    private const int MaxCredit = TCPSendSize * 4;

    /// <summary>Whether the TCP connection is open and not being cleared up.</summary>
    public bool IsConnected => isOpen && !clearingUp && tcpClient != null && tcpClient.Connected;

    private void Run()
    {
        var clock = Stopwatch.StartNew();
        long granted = 0;
        while (readyToStream && !clearingUp)
        {
            long due = clock.ElapsedTicks * bytesPerSecond / Stopwatch.Frequency;
            if (due - granted < bytesPerChunk)
            {
                Thread.Sleep(waitingForData ? 0 : 1);
                continue;
            }

            using (queueLock.Lock())
            {
                int grant = (int)Math.Min(due - granted, MaxCredit - queueSize);
                granted = due;
                if (grant > 0)
                {
                    queueSize += grant;
                }

                queueLoaded = queueSize >= startThreshold;
            }
        }
    }

    private void DestroyLoggerThread()
    {
        readyToStream = false;
        var thread = workingThread;
        workingThread = null;
        if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
        {
            thread.Join(dataLoadTimeoutMilliseconds);
        }

        networkStream?.Dispose();
        networkStream = null;
        tcpClient?.Close();
        tcpClient = null;
        isOpen = false;
    }
}
