using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Raised after the simulation generated a slice.
    /// </summary>
    public class SimulationProgressChangedEventArgs : EventArgs
    {
        public SimulationProgressChangedEventArgs(double progress, GnssTime simulatedTime, GnssTimeSpan simulatedTimeFromStart, TimeSpan elapsedTime, TimeSpan timeLeft)
        {
            Progress = progress;
            SimulatedTime = simulatedTime;
            SimulatedTimeFromStart = simulatedTimeFromStart;
            ElapsedTime = elapsedTime;
            TimeLeft = timeLeft;
        }

        /// <summary>The fraction of the simulation interval done, 0 to 1.</summary>
        public double Progress { get; }

        public GnssTime SimulatedTime { get; }

        public GnssTimeSpan SimulatedTimeFromStart { get; }

        /// <summary>The wall-clock time spent running (pauses excluded).</summary>
        public TimeSpan ElapsedTime { get; }

        /// <summary>The wall-clock time still needed at the rate so far.</summary>
        public TimeSpan TimeLeft { get; }
    }
}
