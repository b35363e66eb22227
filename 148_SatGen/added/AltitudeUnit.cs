namespace Melmevo.SatGen
{
    /// <summary>
    /// The units altitudes are shown in (the "AltitudeUnit_" resource strings name them).
    /// </summary>
    public enum AltitudeUnit
    {
        Metres,
        Feet
    }
}
