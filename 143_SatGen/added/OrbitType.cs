/// <summary>
/// The kind of orbit a satellite flies (the BeiDou and NavIC almanacs set it; the BeiDou frames differ by it).
/// </summary>
internal enum OrbitType
{
    /// <summary>Medium Earth orbit.</summary>
    Meo,
    MediumEarth = Meo,

    /// <summary>Geostationary orbit.</summary>
    Geostationary,

    /// <summary>Inclined geosynchronous orbit.</summary>
    InclinedGeosynchronous,
}
