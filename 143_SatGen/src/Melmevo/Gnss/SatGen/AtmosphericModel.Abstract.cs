using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Defines a common base for ionospheric and tropospheric modelling.
/// </summary>
public abstract class AtmosphericModel
{
    /// <summary>
    /// Gets a value indicating whether the model is active.
    /// </summary>
    internal bool IsModelActive { get; init; }

    internal abstract double ComputeDelay(in GnssTime tr, in Geodetic gd, in Topocentric topo, in uint systemIndex);
}
