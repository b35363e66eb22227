namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Determines which method will be used to calculate <see cref="OrbitalTrajectoryEpochMode"/>.
    /// </summary>
    public enum OrbitalTrajectoryMetricMode
    {
        /// <summary>
        /// Allows calculation of number of satellite revolutions using the apparent orbit's <see cref="Melmevo.Kinematics.Almanac.KeplerianElements.Major"/> axis.
        /// </summary>
        SemiMajorAxis = 0,

        /// <summary>
        /// Allows calculation of number of satellite revolutions using the apparent orbit's <see cref="Melmevo.Kinematics.Almanac.KeplerianElements.MeanMotion"/>. 
        /// </summary>
        RevolutionsPerDay = 1
    }
}
