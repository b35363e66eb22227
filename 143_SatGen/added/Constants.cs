namespace Melmevo.Gnss.SatGen
{
    /// <summary>Limits the trajectories share.</summary>
    internal static class Constants
    {
        /// <summary>The highest trajectory sample rate in Hz (the last of Trajectory's standard rates).</summary>
        internal const int MaxSampleRate = 100;
    }
}
