using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Raised before the simulation generates a slice: the time about to be simulated.
    /// </summary>
    public class BeforeSimulationProgressEventArgs : EventArgs
    {
        public BeforeSimulationProgressEventArgs(GnssTime simulatedTime, GnssTimeSpan simulatedTimeFromStart)
        {
            SimulatedTime = simulatedTime;
            SimulatedTimeFromStart = simulatedTimeFromStart;
        }

        /// <summary>The absolute time of the scenario being simulated.</summary>
        public GnssTime SimulatedTime { get; }

        /// <summary>The simulated time from the start of the scenario.</summary>
        public GnssTimeSpan SimulatedTimeFromStart { get; }
    }
}
