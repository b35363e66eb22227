namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Which imagery the map layer shows.
    /// </summary>
    public enum eMapMode
    {
        Road,
        Satellite,
        Hybrid,
    }
}
