namespace Melmevo.Libraries.Nmea
{
    /// <summary>A latitude; negative values are south.</summary>
    public class Latitude : Coordinate
    {
        public Latitude(double decimalDegrees) : base(decimalDegrees)
        {
        }
    }
}
