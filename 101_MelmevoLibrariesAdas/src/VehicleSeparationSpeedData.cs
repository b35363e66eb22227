/*
 * Holds relative, lateral, longitudinal and temporary relative speeds for a separation result. All
 * start at zero, and only code in this assembly can create an instance or change them.
 */
namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationSpeedData
    {
        internal VehicleSeparationSpeedData()
        {
            this.RelativeSpeed = 0;
            this.LateralSpeed = 0.0;
            this.LongitudinalSpeed = 0.0;
            this.TemporaryRelativeSpeed = 0.0;
        }

        public double RelativeSpeed { get; internal set; }
        public double LateralSpeed { get; internal set; }
        public double LongitudinalSpeed { get; internal set; }
        public double TemporaryRelativeSpeed { get; internal set; }
    }
}
