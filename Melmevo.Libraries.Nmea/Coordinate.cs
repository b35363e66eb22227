using System;

namespace Melmevo.Libraries.Nmea
{
    /// <summary>
    /// A latitude or longitude in decimal degrees, with its unsigned degrees, whole minutes and
    /// seconds for display; the sign of DecimalDegrees gives the hemisphere.
    /// </summary>
    public abstract class Coordinate
    {
        protected Coordinate(double decimalDegrees)
        {
            DecimalDegrees = decimalDegrees;
            var abs = Math.Abs(decimalDegrees);
            Degrees = (int)abs;
            var minutes = (abs - Degrees) * 60;
            Minutes = (int)minutes;
            Seconds = (minutes - Minutes) * 60;
        }

        public double DecimalDegrees { get; }

        public int Degrees { get; }

        public int Minutes { get; }

        public double Seconds { get; }
    }
}
