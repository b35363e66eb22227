using System;
using Melmevo.Geodetics;
using Melmevo.Gnss.TunnelSat;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Plays the simulation live over a TunnelSat link (TunnelSatReplayer, TCP on IPAddress:Port). The
    /// simulator gives it a one-second latency (SatelliteSimulator.ComputeLatencies). Which signals a
    /// TunnelSat stream carries is not in the tree, so its channel plan has no channels and CreateSignal says so.
    /// </summary>
    public sealed class TunnelSatOutput : Output, ILiveOutput
    {
        private readonly GnssTime? simulationEpoch;
        private TunnelSatReplayer replayer;
        private bool isReady;
        private bool isAlive;

        public TunnelSatOutput(string ipAddress, ref int port, GnssTime? simulationEpoch, ref double elevationMask)
            : base(new ChannelPlan(Array.Empty<Channel>(), 0))
        {
            IPAddress = ipAddress;
            Port = port;
            ElevationMask = elevationMask;
            this.simulationEpoch = simulationEpoch;
        }

        public event EventHandler<(TimeSpan playbackTime, bool valid)> BufferUnderrun;

        public event EventHandler PlaybackStarted;

        public event EventHandler<int> BufferLevelChanged;

        /// <summary>The address of the TunnelSat unit.</summary>
        public string IPAddress { get; }

        /// <summary>The unit's data port.</summary>
        public int Port { get; }

        /// <summary>The elevation mask in degrees.</summary>
        public double ElevationMask { get; }

        public OutputLatencyMode DesiredLatencyMode => OutputLatencyMode.RealTime;

        public TimeSpan Latency => replayer?.Latency ?? TimeSpan.Zero;

        public int BufferLength => TunnelSatReplayer.MaxBufferCount;

        public GnssTime? TrueTimeStart => simulationEpoch;

        public bool IsReady
        {
            get => isReady;
            private set
            {
                isReady = value;
                OnPropertyChanged(nameof(IsReady), false);
            }
        }

        public bool IsAlive
        {
            get => isAlive;
            private set
            {
                isAlive = value;
                OnPropertyChanged(nameof(IsAlive), false);
            }
        }

        public void Enable()
        {
            if (replayer != null)
            {
                return;
            }

            replayer = new TunnelSatReplayer(IPAddress, Port, simulationEpoch?.UtcTime());
            replayer.BufferUnderrun += (_, e) => BufferUnderrun?.Invoke(this, e);
            replayer.PlaybackStarted += (_, e) =>
            {
                IsAlive = true;
                PlaybackStarted?.Invoke(this, e);
            };
            replayer.PlaybackStopped += (_, requested) =>
            {
                IsAlive = false;
                if (!requested)
                {
                    ReportException(new System.IO.IOException("Playback was stopped"));
                }
            };
            IsReady = replayer.IsConnected;
        }

        public void Disable()
        {
            replayer?.Dispose();
            replayer = null;
            IsReady = false;
            IsAlive = false;
        }

        public void Cancel() => replayer?.Stop();

        internal override bool HasPendingData(SatelliteSimulator simulator)
        {
            if (replayer == null || !IsReady)
            {
                return false;
            }

            simulator.State = CompressionLevel.Channel0;
            ReadOnlyMemory<byte> data = MergeSegments(simulator);
            replayer.WriteBuffer(in data);
            simulator.State = CompressionLevel.Done;
            return true;
        }

        internal override SampleWriterBase CreateSignal(in Memory<byte> buffer, Channel channel, in double value)
            => throw new NotSupportedException("The signals a TunnelSat stream carries are not in the tree.");

        internal override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Disable();
            }
        }
    }
}
