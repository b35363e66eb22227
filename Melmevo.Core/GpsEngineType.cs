namespace Melmevo.Core
{
    /// <summary>
    /// The GNSS engine a unit is fitted with, as its unit information reports it.
    /// </summary>
    public enum GpsEngineType
    {
        None,
        Unknown
    }
}
