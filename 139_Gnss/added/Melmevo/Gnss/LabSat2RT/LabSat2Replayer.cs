using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Melmevo.Gnss.LabSat2RT
{
    /// <summary>
    /// Plays sample data on a LabSat 2 RT over its USB digital I/O board: the controller connects and sets the
    /// device up, WriteBuffer streams the data frame by frame through the device session's pinned frame
    /// buffer. Playback starts with the first frame (at the start time, when one is given) and stops when a
    /// frame is refused or Stop is called.
    /// </summary>
    public sealed class LabSat2Replayer : LabSat2Controller, IDisposable
    {
        private readonly DateTime? startTime;
        private readonly object writeLock = new object();
        private bool playing;
        private bool stopped;
        private bool disposed;

        public LabSat2Replayer(ChannelBand[] frequencyBands, in int quantization, LatencyMode latencyMode, DateTime? startTime, ReferenceClock referenceClock, in ulong serialDeviceNumber)
            : base(frequencyBands, in quantization, latencyMode, referenceClock, in serialDeviceNumber)
        {
            this.startTime = startTime;
        }

        /// <summary>Raised when a frame could not be played: the playback time and whether it is valid.</summary>
        public event EventHandler<(TimeSpan PlaybackTime, bool Valid)> BufferUnderrun;

        /// <summary>Raised when the first frame is played.</summary>
        public event EventHandler PlaybackStarted;

        /// <summary>Raised when playback stops: true when Stop was asked for, false when the device refused data.</summary>
        public event EventHandler<bool> PlaybackStopped;

        /// <summary>The USB serial numbers of the LabSat 2 RT units attached.</summary>
        public static ulong[] GetUsbIds() => DeviceSession.ListDevices();

        /// <summary>The serial number of the unit with the given USB serial number, as text.</summary>
        public static string GetSerialNumber(in ulong usbId) => usbId.ToString();

        /// <summary>Streams the buffer to the device, one frame of DeviceSession.BufferSize bytes at a time.</summary>
        public void WriteBuffer(in ReadOnlyMemory<byte> buffer)
        {
            DeviceSession device = Device;
            if (device is null || stopped || disposed)
            {
                return;
            }

            lock (writeLock)
            {
                if (!playing && startTime.HasValue)
                {
                    TimeSpan wait = startTime.Value - DateTime.UtcNow - Latency;
                    if (wait > TimeSpan.Zero)
                    {
                        Thread.Sleep(wait);
                    }
                }

                byte[] frame = new byte[DeviceSession.BufferSize];
                for (int offset = 0; offset < buffer.Length; offset += DeviceSession.BufferSize)
                {
                    int length = Math.Min(DeviceSession.BufferSize, buffer.Length - offset);
                    buffer.Slice(offset, length).CopyTo(frame);
                    Marshal.Copy(frame, 0, DeviceSession.BufferAddress, DeviceSession.BufferSize);
                    if (!device.Probe(DeviceSession.BufferAddress))
                    {
                        BufferUnderrun?.Invoke(this, (Latency, playing));
                        Stop(false);
                        return;
                    }

                    if (!playing)
                    {
                        playing = true;
                        PlaybackStarted?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>Stops the playback.</summary>
        public void Stop() => Stop(true);

        private void Stop(bool requested)
        {
            if (stopped)
            {
                return;
            }

            stopped = true;
            bool wasPlaying = playing;
            playing = false;
            if (wasPlaying || !requested)
            {
                PlaybackStopped?.Invoke(this, requested);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            Stop(true);
            disposed = true;
            Device?.Dispose();
        }
    }
}
