namespace Melmevo.Libraries.Adas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A target vehicle whose separation from the source vehicle is measured; samples below the
    /// minimum speed threshold (km/h) are left out of the calculations.
    /// </summary>
    [DataContract]
    public partial class Vehicle
    {
        public Vehicle(double minimumSpeedThreshold)
        {
            this.Dimensions();
            this.MinimumSpeedThreshold = minimumSpeedThreshold;
        }

        [DataMember]
        public double MinimumSpeedThreshold { get; set; }
    }
}
