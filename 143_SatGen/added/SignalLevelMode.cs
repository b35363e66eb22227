namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// How the simulation sets the level of each satellite's signals (a scenario setting, stored by name in
    /// the scenario file). No caller names a value; the two chosen are a fixed level for every satellite and a
    /// level that follows the satellite's elevation.
    /// </summary>
    public enum SignalLevelMode
    {
        Fixed,
        Elevation,
    }
}
