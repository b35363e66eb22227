namespace Melmevo.Geodetics
{
    /// <summary>
    /// The model that altitudes refer to: none/WGS84 for heights above the WGS84 ellipsoid, or a geoid model.
    /// </summary>
    public enum GravitationalModel
    {
        None,
        WGS84,
        EGM96,
        Egm2008,
    }
}
