using System;
using System.Collections.Generic;

namespace Melmevo.Libraries.Nmea
{
    /// <summary>One receiver fix gathered from the NMEA sentences of one epoch.</summary>
    public class GpsSample
    {
        /// <summary>UTC date of the fix (its time of day is in Time).</summary>
        public DateTime Date { get; set; }

        /// <summary>UTC time of day of the fix.</summary>
        public TimeSpan Time { get; set; }

        public Latitude Latitude { get; set; }

        public Longitude Longitude { get; set; }

        /// <summary>Height above mean sea level in metres.</summary>
        public double Height { get; set; }

        public double Speed { get; set; }

        /// <summary>Speed over ground in knots (RMC).</summary>
        public double Knots { get; set; }

        /// <summary>Height of the geoid above the WGS84 ellipsoid in metres (GGA); 0 where the receiver gives none.</summary>
        public double GeoidHeight { get; set; }

        public double Heading { get; set; }

        /// <summary>Satellites used in the fix.</summary>
        public int Satellites { get; set; }

        public int SatellitesInView { get; set; }

        /// <summary>The satellites in view; null when the epoch had no GSV sentences.</summary>
        public IList<Sv> SVs { get; set; }
    }
}
