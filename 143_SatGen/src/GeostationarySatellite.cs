/*
 * Models an SBAS satellite in one of two modes, chosen by the constructor. In fixed mode it sits
 * at a precomputed geostationary point. In wrapped mode it passes clock and orbit requests to
 * another satellite. Each override checks whether a wrapped satellite exists and falls back to the
 * fixed position and a zero clock when there is none. Ids and indices differ by a constant offset
 * of 120.
 */
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

internal sealed class GeostationarySatellite : Satellite
{
    private readonly Datum _datum;
    private readonly Ecef _position;
    
    private readonly Satellite? _orbitalParameters;
    private readonly Constellation? _constellation;
    
    private readonly Opcode _key = Opcode.LNAV;
    private readonly string _label = "KML:KML_GPS_L1C";

    /// <summary>
    /// Places the satellite on the equator at the given longitude in degrees, at altitude equal to
    /// the geostationary orbit radius minus the WGS84 semi-major axis, and converts that point to
    /// ECEF once; no wrapped satellite is kept.
    /// </summary>
    public GeostationarySatellite(in double longitude)
    {
        _datum = SbasConstellation.Wgs84Datum;
        double radius = OrbitalMechanics.GetGeostationaryOrbitRadius(_datum);

        double altitude = radius - _datum.SemiMajorAxis;
        Geodetic pos = Geodetic.FromDegrees(0, longitude, altitude);
        _position = pos.ToEcef(_datum);
    }

    /// <summary>
    /// In wrapped mode _position keeps its default value and is never read, because every state and
    /// clock request goes to params_.
    /// </summary>
    public GeostationarySatellite(Satellite params_, Constellation owner)
    {
        _orbitalParameters = params_;
        _constellation = owner;

        _datum = params_.GeodeticDatum;
    }
    
    public override int Index => IdToIndex(Id);
    
    internal override Datum GeodeticDatum => _datum;

    public override ConstellationType ConstellationType => ConstellationType.SBAS;

    internal Opcode Key
    {
        get => _key;
        init => _key = value;
    }

    internal string Label
    {
        get => _label;
        init => _label = value;
    }
    
    internal Satellite? WrappedSatellite => _orbitalParameters;

    internal Constellation? OwningConstellation => _constellation;

    /// <summary>
    /// For example, id 120 gives index 0 and id 138 gives index 18; IndexToId reverses the mapping.
    /// </summary>
    internal static int IdToIndex(in int id) => id - 120;

    internal static int IndexToId(in int index) => index + 120;
    
    internal override double ComputeClockBias(GnssTime time)
    {
        return _orbitalParameters?.ComputeClockBias(time) ?? 0d;
    }

    /// <summary>
    /// Without a wrapped satellite, time and accuracy are ignored: the fixed position comes back
    /// with an empty velocity and a zero clock correction.
    /// </summary>
    internal override (Ecef, Vector3D) ComputeStateVectors(in GnssTime time, in double compensateBias, AccuracyLevel accuracy, out double clockCorrection)
    {
        if (_orbitalParameters is null)
        {
            clockCorrection = 0d;
            return (_position, Vector3D.Empty);
        }

        return _orbitalParameters.ComputeStateVectors(in time, in compensateBias, accuracy, out clockCorrection);
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the wrapped satellite and constellation
    /// references.
    /// </summary>
    internal override Satellite CloneSatellite() => (GeostationarySatellite)MemberwiseClone();
}
