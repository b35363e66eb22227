namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Where a satellite is seen from a receiver at a time (Constellation.ComputeSatellitesPosition).
    /// </summary>
    public readonly struct SatellitePosition
    {
        public SatellitePosition(Satellite satellite, SatelliteRange range)
        {
            Satellite = satellite;
            Range = range;
        }

        public Satellite Satellite { get; }

        /// <summary>The look angles and distance from the receiver.</summary>
        public SatelliteRange Range { get; }
    }

    /// <summary>
    /// The look angles (radians; azimuth from north towards east) and the distance (m) of a satellite from a
    /// receiver.
    /// </summary>
    public readonly struct SatelliteRange
    {
        public SatelliteRange(double azimuth, double elevation, double distance)
        {
            Azimuth = azimuth;
            Elevation = elevation;
            Distance = distance;
        }

        public double Azimuth { get; }

        public double Elevation { get; }

        public double Distance { get; }
    }
}
