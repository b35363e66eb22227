using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Defines a common base for ionospheric modelling.
/// </summary>
/// <seealso cref="AtmosphericModel" />
public class IonosphericModel : AtmosphericModel
{
    private protected IonosphericModel()
    {
        this.IsModelActive = true;
    }

    internal static IonosphericModel Instance { get; } = new();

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
