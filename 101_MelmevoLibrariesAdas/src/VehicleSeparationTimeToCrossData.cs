/*
 * Holds two time-to-cross values for a separation result; the parameterless constructor leaves
 * both at zero. Only code in this assembly can create or set them.
 */
namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationTimeToCrossData
    {
        internal VehicleSeparationTimeToCrossData(double timeToCross, double timeToCross2)
        {
            this.TimeToCross = timeToCross;
            this.TimeToCross2 = timeToCross2;
        }

        internal VehicleSeparationTimeToCrossData()
        { }

        public double TimeToCross { get; internal set; }

        public double TimeToCross2 { get; internal set; }
    }
}
