/*
 * Streams byte buffers to a TCP endpoint in framed chunks, paced by a shared queue count. Connect
 * opens the socket and sets up the stream and flags, and only then starts a background worker
 * thread. Send checks state, raises the worker's priority once, then splits the buffer into
 * chunks. Each chunk waits under queueLock until readyToStream is set and queueSize covers it,
 * then writes a frame header and the payload and lowers queueSize. The volatile clearingUp flag,
 * set by Abort, Dispose or a failed write, ends pending waits and refuses new sends.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Utilities;

internal sealed partial class TcpSender : IDisposable
{
    public const int DefaultPort = 43686;
    public static readonly TimeSpan WriteTimeout = TimeSpan.FromMilliseconds(ResourceArrays.GetDoubleElement(0));
    public const int ChunkSize = 32768;
    public static readonly byte[] ScratchBuffer = new byte[ResourceArrays.GetIntElement(17)];

    private string ethernetAddress;
    private int ethernetPort;
    private const int bytesPerSecond = 3129344;
    private const int bytesPerChunk = 2048;
    private const int startThreshold = 4096;
    private const int queueLowThreshold = 12288;

    private const int TCPSendSize = 32768;

    private const int dataLoadTimeoutMilliseconds = 2000;

    private const int lowQueueTimeoutMilliseconds = 20;

    private volatile bool queueLoaded;

    /// <summary>
    /// Once set, new sends are refused and any chunk still waiting for queue space gives up.
    /// </summary>
    private volatile bool clearingUp;

    private volatile bool readyToStream;

    /// <summary>
    /// Bytes that may still be written; a chunk is written only when this is at least its length,
    /// and each written chunk subtracts its length while queueLock is held.
    /// </summary>
    private int queueSize;

    private bool isOpen;
    private Thread workingThread;

    /// <summary>
    /// Set once the worker's priority has been raised, so later Send calls skip
    /// ElevateWorkerThread.
    /// </summary>
    private bool waitingForData;

    private TcpClient tcpClient;
    private NetworkStream networkStream;

    private readonly SyncLock queueLock;

    private readonly SingleCallGuard guard;

    public TcpSender(string ipOrPort, int port = DefaultPort)
    {
        ethernetAddress = ipOrPort;
        ethernetPort = port;
        queueSize = 0;
        isOpen = true;
        queueLock = new SyncLock($"LabSat {ethernetAddress}:{ethernetPort}", ResourceArrays.GetIntElement(4));
        guard = new SingleCallGuard();
    }

    /// <summary>
    /// Returns true only when the socket connected; a failed connection is logged and reported as
    /// false rather than thrown.
    /// </summary>
    public bool Connect()
    {
        try
        {
            tcpClient = new TcpClient(ethernetAddress, ethernetPort);
            if (tcpClient.Connected)
            {
                // The stream and flags are set up before the worker thread starts.
                OpenConnection();
                CreateLoggerThread();
                return true;
            }
            tcpClient.Close();
            tcpClient = null;
            return false;
        }
        catch (Exception ex)
        {
            RLLogger.GetLogger().LogMessage("Launching LabSat streaming failed. " + ex.Message);
            return false;
        }
    }

    public void Abort()
    {
        // readyToStream is cleared first so no chunk can pass the queue check, then clearingUp
        // makes waiting senders give up before the worker is torn down.
        readyToStream = false;
        clearingUp = true;
        DestroyLoggerThread();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void OpenConnection()
    {
        if (tcpClient == null)
        {
            throw new InvalidOperationException("TcpClient not initialized");
        }

        tcpClient.SendBufferSize = ResourceArrays.GetIntElement(6);
        tcpClient.SendTimeout = ResourceArrays.GetIntElement(7);
        queueLoaded = false;
        readyToStream = true;
        queueSize = 0;
        networkStream = tcpClient.GetStream();
    }

    private void CreateLoggerThread()
    {
        workingThread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.AboveNormal, Name = $"LabSat {ethernetAddress}:{ethernetPort}" };
        workingThread.Start();
    }

    /// <summary>
    /// A positive timeout bounds each chunk's wait for queue space, not the whole call; zero means
    /// wait without limit.
    /// </summary>
    public bool Send(in ReadOnlySpan<byte> byteBuffer, in int millisecondsTimeout = 0)
    {
        if (!TryPrepareToSend(byteBuffer))
            return false;

        if (!waitingForData)
        {
            ElevateWorkerThread();
        }

        return SendData(byteBuffer, millisecondsTimeout);
    }

    private bool TryPrepareToSend(ReadOnlySpan<byte> byteBuffer)
    {
        if (!IsConnected || byteBuffer.Length == 0 || clearingUp)
        {
            LogThreadState();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Logs only the first matching reason; an empty buffer on a live connection that is not
    /// clearing up logs nothing.
    /// </summary>
    private void LogThreadState()
    {
        IRLLogger logger = RLLogger.GetLogger();
        if (!IsConnected)
        {
            logger.LogMessage("EthernetComms has not been connected");
            return;
        }

        if (tcpClient == null)
        {
            logger.LogMessage("EthernetComms has no TCP open");
            return;
        }

        if (networkStream == null)
        {
            logger.LogMessage("EthernetComms has no network stream open");
            return;
        }
            
        if (clearingUp)
        {
            logger.LogMessage("EthernetComms has finished sending data");
        }
    }

    private void ElevateWorkerThread()
    {
        // Move the working thread to be elevated priority
        if (workingThread != null)
        {
            Thread thisThread = Thread.CurrentThread;
            ThreadPriority oldThreadPriority = thisThread.Priority;
            ThreadPriority newThreadPriority;

            // The new priority is relative to the calling thread: Lowest or BelowNormal gives
            // Normal, Normal gives AboveNormal, and AboveNormal or Highest gives Highest.
            if (oldThreadPriority < ThreadPriority.AboveNormal)
            {
                newThreadPriority = oldThreadPriority == ThreadPriority.Normal ? ThreadPriority.AboveNormal : ThreadPriority.Normal;
            }
            else
            {
                newThreadPriority = ThreadPriority.Highest;
            }

            workingThread.Priority = newThreadPriority;

            waitingForData = true;
        }
    }

    private bool SendData(in ReadOnlySpan<byte> byteBuffer, in int millisecondsTimeout)
    {
        Stopwatch debugWatch = null;

        // Only time the send when a timeout is given
        if (millisecondsTimeout > 0)
        {
            debugWatch = Stopwatch.StartNew();
        }

        int bytesStreamed = 0;
        int bytesLeftToStream = byteBuffer.Length;
        // Loop while there is still data to stream in the buffer
        while (bytesLeftToStream > 0)
        {
            if (!SendChunk(byteBuffer, ref bytesStreamed, ref bytesLeftToStream, debugWatch, in millisecondsTimeout))
            {
                return false;
            }
        }

        return true;
    }

    private bool SendChunk(in ReadOnlySpan<byte> byteBuffer, ref int bytesStreamed, ref int bytesLeftToStream, Stopwatch debugWatch, in int millisecondsTimeout)
    {
        // Every chunk except the last is the configured size; the last carries the remainder.
        int dataLength = Math.Min(bytesLeftToStream, ResourceArrays.GetIntElement(11));

        LockToken? lockToken = AcquireQueueToken(dataLength, debugWatch, in millisecondsTimeout);
        // The lock is held across both writes, so no other chunk written under this lock can come
        // between a header and its payload.
        using (lockToken)
        {
            if (lockToken == null)
            {
                return false;
            }
            
            // Restarting after each acquired chunk makes the timeout apply to each wait
            // separately.
            debugWatch?.Restart();

            if (clearingUp)
            {
                RLLogger.GetLogger().LogMessage("clearingUp signalled but local thread still streaming");
                return false;
            }
            
            try
            {
                networkStream?.Write(Packet.BuildFrame(dataLength, MessageType.Data), 0, ResourceArrays.GetIntElement(12));
                networkStream?.Write(byteBuffer.Slice(bytesStreamed, dataLength));
            }
            catch (System.IO.IOException)
            {
                // Marking clearingUp makes this and every later Send stop instead of writing to a
                // broken stream.
                clearingUp = true;
                RLLogger.GetLogger().LogMessage("IOException");
                return false;
            }

            // Counters move only after both writes succeed, so a failed chunk leaves queueSize
            // unchanged.
            queueSize -= dataLength;
            bytesStreamed += dataLength;
            bytesLeftToStream -= dataLength;
            
            return true;
        }
    }

    private LockToken? AcquireQueueToken(int dataLength, Stopwatch debugWatch, in int millisecondsTimeout)
    {
        while (true)
        {
            // Polls: takes the lock, checks, and if the queue cannot cover the chunk, releases it
            // and sleeps 1 ms so other threads can change queueSize.
            LockToken token = queueLock.Lock();

            bool timedOut;
            try
            {
                timedOut = HasTimedOut(debugWatch, in millisecondsTimeout);
            }
            catch
            {
                // The token must be released when HasTimedOut throws, or the lock would stay held.
                token.Dispose();
                throw;
            }

            if (timedOut)
            {
                token.Dispose();
                return null;
            }

            if (readyToStream && queueSize >= dataLength)
            {
                return token;
            }
            token.Dispose();
            Thread.Sleep(1);
        }
    }

    private bool HasTimedOut(Stopwatch debugWatch, in int millisecondsTimeout)
    {
        // An expired timeout throws TimeoutException rather than returning true; for example, a 50
        // ms timeout with 51 ms elapsed throws, while 50 ms elapsed keeps waiting.
        if (debugWatch != null && millisecondsTimeout > 0 && debugWatch.ElapsedMilliseconds > millisecondsTimeout)
        {
            throw new TimeoutException($"EthernetComms timeout after {debugWatch.ElapsedMilliseconds}ms out of {millisecondsTimeout}ms written");
        }

        // Only clearingUp gives a quiet true, which the caller turns into a null token and a false
        // send.
        if (clearingUp)
        {
            RLLogger.GetLogger().LogMessage("clearingUp signalled again");
            return true;
        }

        return false;
    }

    public bool IsDisposed => guard.AlreadyCalled;

    private void Dispose(bool disposing)
    {
        // The guard makes repeated Dispose calls do nothing; Abort runs only on the first call
        // with disposing true.
        if (guard.CheckAlreadyCalled())
            return;

        if (disposing)
            Abort();
    }
}
