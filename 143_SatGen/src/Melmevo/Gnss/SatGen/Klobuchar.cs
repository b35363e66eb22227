/*
 * Checks and keeps the two four-element coefficient sets, alpha and beta, for a Klobuchar
 * ionospheric model, along with the fixed constants and latitude range that its delay computation
 * draws on.
 */
using Melmevo.DataTypes;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Ionospheric Model Klobuchar
/// </summary>
public sealed partial class Klobuchar : IonosphericModel
{
    public Klobuchar(double[] alpha, double[] beta) : this()
    {
        // Each array must hold exactly four coefficients; a null array fails on the Length access
        // before this test is reached.
        if (alpha.Length != 4)
        {
            throw new ArgumentException(nameof(alpha), nameof(alpha));
        }

        if (beta.Length != 4)
        {
            throw new ArgumentException(nameof(beta), nameof(beta));
        }

        // The caller's arrays are kept as given, not copied, so later edits to them change this
        // model.
        this.Alpha = alpha;
        this.Beta = beta;
    }

    /// <summary>
    /// Gets the alpha.
    /// </summary>
    public double[] Alpha { get; }

    /// <summary>
    /// Gets the beta.
    /// </summary>
    public double[] Beta { get; }

    private static readonly Range<double> dlLLimits = new(IntConstants.ewm(56), IntConstants.ewm(57));
    private const double dl = 1.0 / Math.PI;
    private const double f = 1.0 / 180;
    private const double degToRadians = Math.PI / 180;
    private const double radiansToDeg = 180 / Math.PI;
    private const double R = 350e3;
    private const double A = 6.3781363e6;
    private const double fL = 1.57542e9; // L1 frequency
}
