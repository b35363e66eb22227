namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The model's base construction, which the constructor with the coefficients runs first. Made alone it holds
/// the default coefficients (the editor's fallback when a scenario gives none): the commonly used GPS broadcast
/// set alpha 0.1118e-7, -0.7451e-8, -0.5961e-7, 0.1192e-6, beta 0.1167e6, -0.2294e6, -0.1311e6, 0.1049e7.
/// </summary>
public sealed partial class Klobuchar
{
    public Klobuchar()
    {
        Alpha = new[] { 0.1118e-7, -0.7451e-8, -0.5961e-7, 0.1192e-6 };
        Beta = new[] { 0.1167e6, -0.2294e6, -0.1311e6, 0.1049e7 };
    }
}
