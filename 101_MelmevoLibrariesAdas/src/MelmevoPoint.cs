namespace Melmevo.Libraries.Adas
{
    using System;
    using Melmevo.Core;
    using Melmevo.DataSource;

    /// <summary>
    /// Contacts the Melmevo point functionalities.
    /// </summary>
    [Obsolete("This class is no longer used. Use Melmevo.DataSource.Geodetic instead.", true)]
    public class MelmevoPoint : IMelmevoPoint
    {
        private LatitudeMinutes latitudeMinutes;
        private LongitudeMinutes longitudeMinutes;
        private DistanceMetres altitudeMetres;

        /// <summary>
        /// Initializes a new instance of the MelmevoPoint class.
        /// </summary>
        public MelmevoPoint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the MelmevoPoint class.
        /// </summary>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <param name="altitude">Altitude.</param>
        public MelmevoPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, DistanceMetres altitude)
        {
            // Each point built this way gets a new random Id; the parameterless constructor leaves
            // Id null.
            this.longitudeMinutes = longitude;
            this.latitudeMinutes = latitude;
            this.altitudeMetres = altitude;
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets LatMinutes.
        /// </summary>
        public double LatMinutes
        {
            get
            {
                // The getter relies on a conversion from LatitudeMinutes to double.
                return this.latitudeMinutes;
            }

            set
            {
                this.latitudeMinutes = value;
            }
        }

        /// <summary>
        /// Gets or sets LonMinutes.
        /// </summary>
        public double LonMinutes
        {
            get
            {
                return this.longitudeMinutes;
            }

            set
            {
                this.longitudeMinutes = value;
            }
        }

        /// <summary>
        /// Gets AltitudeMetres.
        /// </summary>
        public double AltitudeMetres
        {
            get
            {
                return this.altitudeMetres;
            }

            set
            {
                this.altitudeMetres = value;
            }
        }

        /// <summary>
        /// Check that the items are equal, same as default !=.
        /// </summary>
        /// <param name="a">Valid first item.</param>
        /// <param name="b">Valid second item.</param>
        /// <returns>true if valid else false.</returns>
        public static bool AreEqual(MelmevoPoint a, MelmevoPoint b)
        {
            // check all is valid
            return a != null && b != null &&

            // check properties the same
            Maths.Compare(a.LatMinutes, b.LatMinutes, 1E-11) == ValueIs.Equal &&
            Maths.Compare(a.LonMinutes, b.LonMinutes, 1E-11) == ValueIs.Equal &&
            Maths.Compare(a.AltitudeMetres, b.AltitudeMetres, 1E-11) == ValueIs.Equal;
        }

        /// <summary>
        /// Check that the items are not equal, same as default =.
        /// </summary>
        /// <param name="a">Valid first item.</param>
        /// <param name="b">Valid second item.</param>
        /// <returns>true if valid else false.</returns>
        public static bool AreNotEqual(MelmevoPoint a, MelmevoPoint b)
        {
            return !AreEqual(a, b);
        }

        /// <summary>
        /// Creates a new point with the same latitude, longitude and altitude.
        /// </summary>
        /// <param name="point">MelmevoPoint point to copy.</param>
        /// <returns>MelmevoPoint copied point.</returns>
        public static MelmevoPoint Swap(MelmevoPoint point)
        {
            // The values are copied into a new point that gets a new Id; a null argument throws.
            return new MelmevoPoint(point.LatMinutes, point.LonMinutes, point.AltitudeMetres);
        }
    }
}
