namespace Melmevo.Gnss.SatGen;

/// <content>
/// Provides support for obtaining and setting satellite ID
/// </content>
public abstract partial class Satellite
{
    /// <summary>
    /// Gets or sets the unique identifier (ID) of the satellite.
    /// </summary>
    public int Id { get; set; }
}
