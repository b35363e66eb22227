namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The method used to calculate number of satellite revolutions given a trajectory <see cref="OrbitalTrajectoryMetricMode"/>.
    /// </summary>
    public enum OrbitalTrajectoryEpochMode
    {
        /// <summary>
        /// Use a <see cref="System.DateTime"/> based input.
        /// </summary>
        DateTime = 0,

        /// <summary>
        /// Use the fractional part of the Julian day to calculate the number of revolutions.
        /// </summary>
        Fractional = 1

    }
}
