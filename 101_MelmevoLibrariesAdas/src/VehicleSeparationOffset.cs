/*
 * Pair of lateral and longitudinal ranges for a vehicle offset. As a struct it is copied on
 * assignment, so changing a copy leaves the stored value unchanged.
 */
namespace Melmevo.Libraries.Adas
{
    public struct VehicleSeparationOffset
    {
        private double lateralRange;
        private double longitudinalRange;
        public VehicleSeparationOffset(double lateralRange, double longitudinalRange)
        {
            this.lateralRange = lateralRange;
            this.longitudinalRange = longitudinalRange;
        }
        internal double LateralRange { get => lateralRange; set => lateralRange = value; }
        internal double LongitudinalRange { get => longitudinalRange; set => longitudinalRange = value; }
    }
}
