using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Defines a common base for tropospheric modelling.
/// </summary>
/// <seealso cref="AtmosphericModel" />
public class TroposphericModel : AtmosphericModel
{
    internal TroposphericModel()
    {
        this.IsModelActive = false;
    }

    /// <summary>
    /// Gets the default instance.
    /// </summary>
    internal static TroposphericModel Instance { get; } = new();

    /// <inheritdoc/>
    internal override double ComputeDelay(in GnssTime tr, in Geodetic gd, in Topocentric topo, in uint systemIndex)
    {
        _ = gd;
        _ = topo;
        _ = systemIndex;
        var value = 0.0d;
        return value;
    }
}
