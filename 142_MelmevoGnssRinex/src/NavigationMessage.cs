/*
 * Navigation-file message that adds a satellite system to the common RINEX header fields and
 * compares it as part of equality.
 */
namespace Melmevo.Gnss.Rinex;

public class NavigationMessage : RinexMessage, IEquatable<NavigationMessage>
{
    /// <summary>
    /// Satellite system.
    /// </summary>
    public SatelliteSystem SatelliteSystem;

    public bool Equals(NavigationMessage? other)
    {
        return base.Equals(other) && SatelliteSystem.Equals(other.SatelliteSystem);
    }
}
