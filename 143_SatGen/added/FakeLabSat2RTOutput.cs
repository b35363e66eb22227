using System;
using System.Collections.Generic;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A LabSat 2 RT output without a device, for tests: it takes the simulation's data as the real one does
    /// and plays nothing (like FakeLabSat2Output for files). Enable makes it ready; the first data starts the
    /// playback.
    /// </summary>
    public sealed class FakeLabSat2RTOutput : LabSat2Output, ILiveOutput
    {
        private readonly OutputLatencyMode desiredLatencyMode;
        private bool isReady;
        private bool isAlive;

        public FakeLabSat2RTOutput(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization, OutputLatencyMode desiredLatencyMode)
            : base(string.Empty, signalTypes, desiredQuantization)
        {
            this.desiredLatencyMode = desiredLatencyMode;
        }

        public event EventHandler<(TimeSpan playbackTime, bool valid)> BufferUnderrun;

        public event EventHandler PlaybackStarted;

        public event EventHandler<int> BufferLevelChanged;

        public OutputLatencyMode DesiredLatencyMode => desiredLatencyMode;

        public TimeSpan Latency => TimeSpan.Zero;

        public int BufferLength => 2;

        public GnssTime? TrueTimeStart => null;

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

        internal override bool HasPendingData(SatelliteSimulator simulator)
        {
            simulator.State = CompressionLevel.Channel0;
            _ = MergeSegments(simulator);
            simulator.State = CompressionLevel.Done;
            if (IsReady && !IsAlive)
            {
                IsAlive = true;
                PlaybackStarted?.Invoke(this, EventArgs.Empty);
            }

            return IsReady;
        }

        public void Enable() => IsReady = true;

        public void Disable()
        {
            IsReady = false;
            IsAlive = false;
        }

        public void Cancel() => IsAlive = false;
    }
}
