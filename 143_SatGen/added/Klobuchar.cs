namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The model's base construction, which the constructor with the coefficients runs first.
/// </summary>
public sealed partial class Klobuchar
{
    private Klobuchar()
    {
    }
}
