namespace Melmevo.Geodetics
{
    /// <summary>
    /// Geodetic datums (reference frames) of the GNSS constellations.
    /// </summary>
    public enum Datum
    {
        WGS84,
        PZ90,
        GTRF,
        CGCS2000,
    }
}
