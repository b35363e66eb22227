namespace Melmevo.Libraries.Nmea
{
    /// <summary>A longitude; negative values are west.</summary>
    public class Longitude : Coordinate
    {
        public Longitude(double decimalDegrees) : base(decimalDegrees)
        {
        }
    }
}
