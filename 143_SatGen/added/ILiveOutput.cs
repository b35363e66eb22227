using System;
using System.ComponentModel;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// An output that plays the simulation live on a device (LabSat 2 RT, LabSat 4 RT) instead of writing a
    /// file. The simulator reads its latency mode to choose its start margin; the simulation view model
    /// follows IsReady and IsAlive through PropertyChanged and the buffer level through BufferLevelChanged.
    /// </summary>
    public interface ILiveOutput : INotifyPropertyChanged
    {
        /// <summary>Raised when the device ran out of data: the playback time and whether it is valid.</summary>
        event EventHandler<(TimeSpan playbackTime, bool valid)> BufferUnderrun;

        /// <summary>Raised when the device starts playing.</summary>
        event EventHandler PlaybackStarted;

        /// <summary>Raised with the device's buffer level.</summary>
        event EventHandler<int> BufferLevelChanged;

        /// <summary>The latency mode the output was asked for.</summary>
        OutputLatencyMode DesiredLatencyMode { get; }

        /// <summary>The latency between the data written and the signal on air.</summary>
        TimeSpan Latency { get; }

        /// <summary>How many blocks the output keeps in hand.</summary>
        int BufferLength { get; }

        /// <summary>The satellite time at the start of the playback, when one was set.</summary>
        GnssTime? TrueTimeStart { get; }

        /// <summary>Whether the device is connected and takes data.</summary>
        bool IsReady { get; }

        /// <summary>Whether the device is playing.</summary>
        bool IsAlive { get; }

        /// <summary>Connects the device.</summary>
        void Enable();

        /// <summary>Releases the device.</summary>
        void Disable();

        /// <summary>Stops the playback.</summary>
        void Cancel();
    }
}
