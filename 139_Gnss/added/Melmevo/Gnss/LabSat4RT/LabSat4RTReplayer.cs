using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.Gnss.LabSat4RT
{
    /// <summary>
    /// Plays sample data on a LabSat 4 RT over its TCP data port (the same paced link as TunnelSat). The
    /// configuration is kept for the playback; the device's discovery and status commands are not in the tree,
    /// so FindDevices and GetStatus say so.
    /// </summary>
    public sealed class LabSat4RTReplayer : IDisposable
    {
        private readonly TcpSender sender;
        private readonly DateTime? startTime;
        private readonly LabSat4RTConfiguration configuration;
        private bool playing;
        private bool stopped;
        private bool disposed;

        public LabSat4RTReplayer(string rigAddress, LabSat4RTConfiguration configuration, DateTime? startTime, int tcpPort, int udpPort)
        {
            this.configuration = configuration;
            this.startTime = startTime;
            sender = new TcpSender(rigAddress, tcpPort);
            IsConnected = sender.Connect();
        }

        public event EventHandler<int> BufferLevelChanged;

        public event EventHandler<(TimeSpan pts, bool Disposing)> BufferUnderrun;

        public event EventHandler PlaybackStarted;

        public event EventHandler<bool> PlaybackStopped;

        /// <summary>Whether the data port is connected.</summary>
        public bool IsConnected { get; }

        /// <summary>Whether the unit is connected and has its configuration.</summary>
        public bool IsReady => IsConnected && configuration != null && !stopped;

        /// <summary>The link's latency: the sender's write timeout.</summary>
        public TimeSpan Latency => TcpSender.WriteTimeout;

        /// <summary>The unit's serial number, when the unit reported one.</summary>
        public string SerialNumber { get; private set; }

        /// <summary>Why the playback ended, when it ended on its own.</summary>
        public string TerminationReason { get; private set; }

        public static Task<(string Address, string SerialNumber, bool IsReady)[]> FindDevices(int discoveryPort)
            => throw new NotSupportedException("The LabSat 4 RT discovery command is not in the tree.");

        public static Task<(string SerialNumber, bool IsReady)> GetStatus(string address, int commandPort)
            => throw new NotSupportedException("The LabSat 4 RT status command is not in the tree.");

        /// <summary>Sends the buffer on the data port; false when the link refused it.</summary>
        public bool WriteBuffer(ReadOnlyMemory<byte> data)
        {
            if (!IsReady || disposed)
            {
                return false;
            }

            if (!playing && startTime.HasValue)
            {
                TimeSpan wait = startTime.Value - DateTime.UtcNow - Latency;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }

            if (!sender.Send(data.Span, (int)Latency.TotalMilliseconds))
            {
                TerminationReason = "the data link refused the buffer";
                BufferUnderrun?.Invoke(this, (Latency, false));
                Stop(false);
                return false;
            }

            if (!playing)
            {
                playing = true;
                PlaybackStarted?.Invoke(this, EventArgs.Empty);
            }

            return true;
        }

        public void Stop() => Stop(true);

        private void Stop(bool requested)
        {
            if (stopped)
            {
                return;
            }

            stopped = true;
            sender.Abort();
            if (playing || !requested)
            {
                playing = false;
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
            sender.Dispose();
        }
    }
}
