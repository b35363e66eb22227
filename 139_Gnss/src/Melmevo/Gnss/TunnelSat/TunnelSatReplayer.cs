#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Utilities;

namespace Melmevo.Gnss.TunnelSat;

/// <summary>
/// A replayer for the TunnelSat. Streams buffered data to the TunnelSat.
/// </summary>
public sealed class TunnelSatReplayer : IDisposable
{
    private readonly TunnelConnection? socketReplayer;
    private const int defaultBufferSize = 10000;

    private readonly Queue<ReadOnlyMemory<byte>> buffers = new(MaxBufferCount);

    private readonly SyncLock bufferLock = new(nameof(bufferLock));
    private readonly SemaphoreSlim fillSemaphore = new(MaxBufferCount);
    private readonly SemaphoreSlim landSemaphore = new(1);
    private readonly SemaphoreSlim stopStreamSemaphore = new(1);

    private readonly Thread streamThread;

    private const int bufferFillRate = 5000;
    private const int bufferFillHysteresis = 3000;

    // Data stream time tracking
    private readonly DateTime? startTime;

    private bool streamHealthy;
    private bool stopStream;
    private int headOffset;
    private TimeSpan bufferTime;
    private readonly Stopwatch streamStopWatch;

    private readonly Queue<(int, TimeSpan)> genBufferTags;
    private readonly Queue<(int, TimeSpan)> sentBufferTags;
    private int bufferSize;
    private TimeSpan latency;
    private long bytesWritten;
    private long bytesSent;
    private int genBufferIndex;
    private int tryReadBufferIndex;
    private int sentBufferIndex;
    private int tagTag = -1;
    // A timer for when the stream is unexpectedly terminated.
    private readonly Timer unexpectedStreamTerminationTimer;
    private readonly TimeSpan maxTcpTimeoutBeforeStop;
    public const int DefaultDataPort = 43686;
    public const int MaxBufferCount = 2;
    private readonly SingleCallGuard disposeGuard = new();

    /// <summary>
    /// Raised with the tracking latency and whether it is within the buffer time
    /// </summary>
    public event EventHandler<(TimeSpan, bool)>? BufferUnderrun;
    /// <summary>
    /// Raised when data starts being sent to the TunnelSat
    /// </summary>
    public event EventHandler? PlaybackStarted;
    /// <summary>
    /// Raised when playback stops. True if the stop was requested through <see cref="Stop()"/>
    /// </summary>
    public event EventHandler<bool>? PlaybackStopped;

    /// <summary>
    /// Starts a TunnelSat replayer. Data is streamed once the buffers have been filled.
    /// </summary>
    /// <param name="address">The address of the TunnelSat to send data to</param>
    /// <param name="port">The port on the TunnelSat to send data to</param>
    /// <param name="startTime">A start time. This is intended for programs that process
    /// their data by DateTime</param>
    public TunnelSatReplayer(string address, in int port = DefaultDataPort, DateTime? startTime = null)
    {
        this.startTime = startTime;

        unexpectedStreamTerminationTimer = new(UnexpectedStreamTerminationTimerCallback);
        // Start the TCP socket
        socketReplayer = new TunnelConnection(address, port);
        socketReplayer.Connect();
        landSemaphore.Wait();
        stopStreamSemaphore.Wait();

        streamStopWatch = Stopwatch.StartNew();

        genBufferTags = new Queue<(int, TimeSpan)>();
        sentBufferTags = new Queue<(int, TimeSpan)>();
        maxTcpTimeoutBeforeStop = TimeSpan.FromSeconds(1);

        // Engage the stream thread
        streamThread = new Thread(StreamThread)
        {
            IsBackground = true,
            Priority = ThreadPriority.Highest,
            Name = $"{nameof(TunnelSatReplayer)} to {address}:{port}"
        };
        streamThread.Start();
    }

    /// <summary>
    /// True if the replayer is connected to the device
    /// </summary>
    public bool IsConnected
    {
        [DebuggerStepThrough]
        get => socketReplayer!.IsConnected;
    }
    /// <summary>
    /// Gets the current buffer latency.
    /// </summary>
    public TimeSpan Latency
    {
        [DebuggerStepThrough]
        get => latency + TunnelConnection.WriteTimeout;
    }
    /// <summary>
    /// Lets the stream thread start sending data to the TunnelSat
    /// </summary>
    private void StartStream()
    {
        if (!IsConnected)
        {
            return;
        }

        streamHealthy = true;
        landSemaphore.Release(1);
    }

    /// <summary>
    /// Stops receiving data on the TunnelSat
    /// </summary>
    public void Stop()
    {
        Stop(true);
    }

    private void Stop(bool requested)
    {
        bool was_streamHealthy = streamHealthy;

        streamHealthy = false;
        stopStream = true;

        DisableUnexpectedStreamTerminationTimer();

        // Notify any thread which is waiting on the following semaphores
        stopStreamSemaphore.Release(1);

        fillSemaphore.Release(1);
        landSemaphore.Release(1);

        if (streamThread.IsAlive)
        {
            streamThread.Join(1000);
        }

        socketReplayer!.Dispose();
        if (!IsDisposed)
        {
            landSemaphore.Wait();
            stopStreamSemaphore.Wait();
        }

        if (was_streamHealthy)
        {
            OnPlaybackStopped(requested);
        }
    }

    /// <summary>
    /// Main stream to the stream thread.
    /// </summary>
    private void StreamThread()
    {
        if (!CanStreamOpen(landSemaphore))
        {
            return;
        }

        if (startTime.HasValue)
        {
            DateTime time = startTime.Value - TunnelConnection.WriteTimeout;
            WaitUntilTime(time);
        }
        // Start/continue streaming

        int sendTimeoutMilliseconds = (int)maxTcpTimeoutBeforeStop.TotalMilliseconds;
        if (!socketReplayer!.Send(GetBuffer(), sendTimeoutMilliseconds))
        {
            landSemaphore.Release(1);
            Stop(false);
            return;

        }
        OnPlaybackStarted();
        SetUnexpectedStreamTerminationTimerState();
        while (streamHealthy)
        {
            if (!socketReplayer.Send(GetBuffer(), sendTimeoutMilliseconds))
            {
                landSemaphore.Release(1);
                Stop(false);
                return;
            }

            SetUnexpectedStreamTerminationTimerState();
        }

        landSemaphore.Release(1);
    }

    /// <summary>
    /// Writes a stream of data to the TunnelSat
    /// </summary>
    /// <param name="buffer">A stream of data</param>
    public void WriteBuffer(in ReadOnlyMemory<byte> buffer)
    {
        TimeSpan writeTime = streamStopWatch.Elapsed;

        // Don't listen unless we're connected
        if (!IsConnected || stopStream || IsDisposed)
        {
            return;
        }

        TimeSpan trackingLatency;
        if (bufferSize == 0)
        {
            // Set the buffer size and initial latency,
            bufferSize = buffer.Length;
            latency = TimeSpan.FromMilliseconds(1000 * ((long)buffer.Length << 2) / 3089);
            bytesSent = buffer.Length;
            double fillTimeMilliseconds = 10;
            TimeSpan timeDelta = TimeSpan.FromMilliseconds(fillTimeMilliseconds);
            bufferTime = latency - timeDelta;
        }
        // Start streaming once the buffers are full
        if (!streamHealthy && buffers.Count == MaxBufferCount)
        {
            StartStream();
        }

        ThreadPriority initialThreadPriority = Thread.CurrentThread.Priority;
        Thread.CurrentThread.Priority = ThreadPriority.Highest;
        fillSemaphore.Wait();
        Thread.CurrentThread.Priority = initialThreadPriority;

        if (stopStream)
        {
            return;
        }

        // Tag the buffers with incrementing index numbers and elapsed times
        using (LockToken bufferLock = this.bufferLock.Lock())
        {
            genBufferTags.Enqueue((genBufferIndex, writeTime));
            buffers.Enqueue(buffer);
            genBufferIndex += 1;

            trackingLatency = CalculateLatency();
        }

        if (trackingLatency > TimeSpan.Zero)
        {
            bool error = trackingLatency <= bufferTime;
            OnTrackingLatencyOccurred(trackingLatency, error);
        }

    }

    /// <summary>
    /// Gets the next data to send to the TunnelSat. If no data is available in time,
    /// padding is returned instead.
    /// </summary>
    /// <returns>The data to send</returns>
    private ReadOnlySpan<byte> GetBuffer()
    {
        TimeSpan readTime = streamStopWatch.Elapsed;
        LockToken lockToken = bufferLock.Lock();
        DequeueUnusedNumberTags();

        if (buffers.Count == 0)
        {
            // Yield for up to the buffer time to let more data arrive.
            if (sentBufferTags.Count == 0 && tryReadBufferIndex > tagTag + MaxBufferCount - 1)
            {
                TimeSpan maxWaitTime = readTime + bufferTime;
                do
                {
                    lockToken.Dispose();
                    Thread.Yield();
                    lockToken = bufferLock.Lock();
                } while (buffers.Count == 0 && streamStopWatch.Elapsed < maxWaitTime && streamHealthy);
            }

            // Still no data: send padding
            if (buffers.Count == 0)
            {
                if (tryReadBufferIndex > tagTag)
                {
                    sentBufferTags.Enqueue((tryReadBufferIndex, readTime));
                }
                tagTag = tryReadBufferIndex;
                headOffset += TunnelConnection.ScratchBuffer.Length;
                bytesWritten += TunnelConnection.ScratchBuffer.Length;

                if (bytesWritten > bytesSent)
                {
                    bytesSent += bufferSize;
                    tryReadBufferIndex += 1;
                    sentBufferTags.Enqueue((tryReadBufferIndex, readTime));
                }

                lockToken.Dispose();
                return TunnelConnection.ScratchBuffer;
            }
        }

        ReadOnlyMemory<byte> headBuffer = buffers.Peek();
        ReadOnlySpan<byte> outputBuffer = headBuffer.Span;
        if (headOffset > 0)
        {
            // Skip the part of the buffer that has already been sent.
            outputBuffer = outputBuffer[headOffset..];
        }

        headOffset += outputBuffer.Length;
        bytesWritten += outputBuffer.Length;

        if (bytesWritten > bytesSent)
        {
            bytesSent += bufferSize;
            tryReadBufferIndex += 1;
        }

        lockToken.Dispose();
        return outputBuffer;
    }

    /// <summary>
    /// Drops the buffers that have been sent completely
    /// </summary>
    private void DequeueUnusedNumberTags()
    {
        while (buffers.TryPeek(out ReadOnlyMemory<byte> head))
        {
            if (headOffset < head.Length)
            {
                break;
            }

            DequeueNumberTags();
        }
    }

    /// <summary>
    /// Drop consumed tags
    /// </summary>
    private void DequeueNumberTags()
    {
        // Get rid of sent tags that are the same or earlier than the current
        // sent buffer index.
        while (sentBufferTags.TryPeek(out (int bufferNumber, TimeSpan) sentHead) &&
               sentHead.bufferNumber <= sentBufferIndex)
        {
            _ = sentBufferTags.Dequeue();
        }

        while (genBufferTags.TryPeek(out (int bufferNumber, TimeSpan) bufferTime))
        {
            if (bufferTime.bufferNumber <= sentBufferIndex)
            {
                _ = genBufferTags.Dequeue();
            }
            else
            {
                break;
            }
        }

        ReadOnlyMemory<byte> head = buffers.Dequeue();
        headOffset -= head.Length;

        sentBufferIndex++;
        fillSemaphore.Release(1);
    }

    private TimeSpan CalculateLatency()
    {
        if (sentBufferTags.TryPeek(out (int bufferNumber, TimeSpan dateTime) sentHead))
        {
            // Discard tags older than the oldest sent tag.
            while (genBufferTags.TryPeek(out (int bufferNumber, TimeSpan) genHead) && genHead.bufferNumber < sentHead.bufferNumber)
            {
                _ = genBufferTags.Dequeue();
            }

            if (genBufferTags.TryPeek(out (int bufferNumber, TimeSpan dateTime) nextGenTag)
                && nextGenTag.bufferNumber == sentHead.bufferNumber)
            {
                _ = genBufferTags.Dequeue();
                _ = sentBufferTags.Dequeue();

                TimeSpan delta = nextGenTag.dateTime - sentHead.dateTime;
                if (delta > TimeSpan.Zero)
                {
                    return delta;
                }
            }
        }

        return TimeSpan.Zero;
    }

    private void OnTrackingLatencyOccurred(in TimeSpan trackLatency, in bool error)
    {

        BufferUnderrun?.Invoke(this, (trackLatency, error));
    }

    private void OnPlaybackStarted()
    {
        PlaybackStarted?.Invoke(this, EventArgs.Empty);
    }

    private void OnPlaybackStopped(in bool requested)
    {
        PlaybackStopped?.Invoke(this, requested);
    }

    /// <summary>
    /// Waits until either the semaphore is released or the stream is stopped.
    /// </summary>
    /// <param name="semaphore">The semaphore to wait for</param>
    /// <returns>True if the semaphore was released, false if the stream was stopped</returns>
    private bool CanStreamOpen(SemaphoreSlim semaphore)
    {
        WaitHandle[] waitHandles = new WaitHandle[2] { semaphore.AvailableWaitHandle, stopStreamSemaphore.AvailableWaitHandle };
        if (WaitHandle.WaitAny(waitHandles) > 0 || stopStream)
        {
            landSemaphore.Release();
            stopStreamSemaphore.Release();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Waits until the given time is reached or the stream is stopped.
    /// </summary>
    /// <param name="time">The time to wait for</param>
    private void WaitUntilTime(in DateTime time)
    {
        Stopwatch stopwatch = new();
        DateTime initialTime = DateTime.UtcNow;
        DateTime tickTime = DateTime.UtcNow;
        while (tickTime == initialTime)
        {
            tickTime = DateTime.UtcNow;
        }

        stopwatch.Start();
        while (tickTime + stopwatch.Elapsed < time)
        {
            if (stopStream)
            {
                break;
            }
        }
    }

    private void UnexpectedStreamTerminationTimerCallback(object? _)
    {
        IRLLogger logger = RLLogger.GetLogger();
        logger.LogMessage($"{nameof(TunnelSatReplayer)} encountered an unexpected stream termination (no data activity on the " +
        $"socket for {maxTcpTimeoutBeforeStop.TotalSeconds} seconds or more). The TCP socket will be forcibly closed.");
        Stop(false);
    }

    private void SetUnexpectedStreamTerminationTimerState()
    {
        unexpectedStreamTerminationTimer.Change(maxTcpTimeoutBeforeStop, Timeout.InfiniteTimeSpan);
    }

    private void DisableUnexpectedStreamTerminationTimer()
    {
        unexpectedStreamTerminationTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }
    #region IDisposable Implementation Details

    /// <summary>
    /// True if the stream has been disposed
    /// </summary>
    public bool IsDisposed => disposeGuard.AlreadyCalled;

    /// <summary>
    /// Disposes of the replayer stream.
    /// </summary>
    /// <param name="disposing">True if the operation called is explicit</param>
    private void Dispose(in bool disposing)
    {
        if (!disposeGuard.CheckAlreadyCalled() && disposing)
        {
            Stop();
            fillSemaphore.Dispose();
            landSemaphore.Dispose();
            stopStreamSemaphore.Dispose();
            unexpectedStreamTerminationTimer.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
