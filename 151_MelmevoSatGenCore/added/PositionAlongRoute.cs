using Melmevo.Geodetics;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// A point of a scenario's route: the time from the start (s), the speed (m/s), the location and, once
    /// counted, the number of satellites in view there.
    /// </summary>
    public struct PositionAlongRoute
    {
        public PositionAlongRoute(double time, double velocity, Geodetic location)
        {
            Time = time;
            Velocity = velocity;
            Location = location;
            ActiveSatelliteCount = null;
        }

        public PositionAlongRoute(PositionAlongRoute position, int? activeSatelliteCount)
            : this(position.Time, position.Velocity, position.Location)
        {
            ActiveSatelliteCount = activeSatelliteCount;
        }

        public double Time { get; }

        public double Velocity { get; }

        public Geodetic Location { get; }

        public int? ActiveSatelliteCount { get; private set; }

        public void UpdateActiveSatelliteCount(int? activeSatelliteCount) => ActiveSatelliteCount = activeSatelliteCount;
    }
}
