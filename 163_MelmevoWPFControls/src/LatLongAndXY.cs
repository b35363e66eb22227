namespace Melmevo.WPF.Controls
{
    using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.Geodetics;

    /// <summary>
    /// A struct containing the Geodetic and LocalTangentPlane points
    /// </summary>
    public partial struct LatLongAndXY
    {
        /// <summary>
        /// The <see cref="LocalTangentPlane"/>
        /// </summary>
        private LocalTangentPlane? xypoint;

        /// <summary>
        /// The <see cref="Geodetic"/>
        /// </summary>
        private Geodetic? latlong;

        /// <summary>
        /// Optional, and null unless it is passed to the constructor.
        /// </summary>
        private double? heading;

        /// <summary>
        /// Initializes a new instance of the <see cref="LatLongAndXY"/> struct.
        /// </summary>
        /// <param name="latlong">The latlong.</param>
        /// <param name="xypoint">The xypoint.</param>
        public LatLongAndXY(Geodetic? latlong, LocalTangentPlane? xypoint = null, double? heading = null)
        {
            // Any part may be null. A default-constructed instance has all three parts null.
            this.latlong = latlong;
            this.xypoint = xypoint;
            this.heading = heading;
        }

        /// <summary>
        /// Gets the xy point.
        /// </summary>
        /// <value>
        /// The xy point.
        /// </value>
        public LocalTangentPlane? XYPoint => this.xypoint;

        /// <summary>
        /// Gets the lat long.
        /// </summary>
        /// <value>
        /// The lat long.
        /// </value>
        public Geodetic? LatLong => this.latlong;

        public double? Heading => this.heading;
    }
}
