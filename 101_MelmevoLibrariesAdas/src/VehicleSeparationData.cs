/*
 * Immutable record of one vehicle sample: a local tangent plane position, a distance increment and
 * a UTC time, all set once by the constructor and exposed through read-only properties.
 */
using Melmevo.Geodetics;

namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationData
    {
        private Melmevo.Geodetics.LocalTangentPlane position;
        private double distanceIncrement;
        private double utcTime;

        public VehicleSeparationData(Melmevo.Geodetics.LocalTangentPlane position, double distanceIncrement, double utcTime)
        {
            this.position = position;
            this.distanceIncrement = distanceIncrement;
            this.utcTime = utcTime;
        }

        public Melmevo.Geodetics.LocalTangentPlane Position { get { return position; } }
        public double DistanceIncrement { get { return distanceIncrement; } }
        public double UtcTime { get { return utcTime; } }
    }
}
