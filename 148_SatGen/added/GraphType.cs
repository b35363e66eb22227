namespace Melmevo.SatGen
{
    /// <summary>
    /// The profiles the graphs panel draws along the route.
    /// </summary>
    public enum GraphType
    {
        Speed,
        Elevation
    }
}
