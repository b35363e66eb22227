using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    public abstract partial class Trajectory
    {
        // The NMEA outputs' form of the sentence methods: the time step index with the elevation cut-off and the
        // satellite counts of the output settings. The sentences the tree writes (Geodetic.ToGGALine,
        // Ecef.ToRMCLine/ToVTGLine) carry no satellite list, so those settings do not change the line.

        public string GetGGALine(in int timeStepIndex, LeapSeconds leapSeconds, GravitationalModel gravitationalModel,
            double elevationCutOffDegrees, int numberOfSatellitesInGGAOutput)
            => GetGGALine(in timeStepIndex, leapSeconds, gravitationalModel);

        public string GetRMCLine(in int timeStepIndex, LeapSeconds leapSeconds, GravitationalModel gravitationalModel,
            double elevationCutOffDegrees, int numberOfSatellitesInGGAOutput, int numberOfSatellitesInRMCOutput)
            => GetRMCLine(in timeStepIndex, leapSeconds, gravitationalModel);

        public string GetVTGLine(in int timeStepIndex, GravitationalModel gravitationalModel,
            double elevationCutOffDegrees, int numberOfSatellitesInGGAOutput)
            => GetVTGLine(in timeStepIndex, gravitationalModel);
    }
}

namespace Melmevo.Gnss.SatGen
{
    public abstract partial class Trajectory
    {
        /// <summary>The fewest positions a file trajectory interpolates (the Akima spline needs five).</summary>
        private protected const int MinInputPoints = 5;
    }
}
