namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// A target vehicle whose separation from the source vehicle is measured; samples below the
    /// minimum speed threshold (km/h) are left out of the calculations.
    /// </summary>
    public class Vehicle
    {
        public Vehicle(double minimumSpeedThreshold)
        {
            this.MinimumSpeedThreshold = minimumSpeedThreshold;
        }

        public double MinimumSpeedThreshold { get; set; }
    }
}
