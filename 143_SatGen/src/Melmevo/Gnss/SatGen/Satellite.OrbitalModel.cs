namespace Melmevo.Gnss.SatGen;

/// <content>
/// This part contains the enabled state of the satellite
/// </content>
public abstract partial class Satellite
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    public bool IsEnabled { get; set; } = true;
}
