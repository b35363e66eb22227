namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The value used with regard to the Right Ascension of the Ascending node. This is used in the calculation of the apparent orbit using <see cref="Melmevo.Kinematics.Almanac.KeplerianElements.GetPositionAndVelocityECI(double)"/>.
    /// </summary>
    public enum OrbitalTrajectoryLongitudeOfAscendingNodeMode
    {
        /// <summary>
        /// Allows manual entry of a <see cref="Melmevo.Units.Angle"/>.
        /// </summary>
        Epoch = 0,

        /// <summary>
        /// Uses the effects for Earth's own rotation rate and the <see cref="Melmevo.Geodetics.Constants.J2Constant"/>.
        /// </summary>
        J2000 = 1
    }
}
