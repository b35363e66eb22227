using MathNet.Numerics.Interpolation;

/// <summary>
/// An Akima cubic spline through sampled values (the trajectories take their velocities from its derivative):
/// MathNet's Akima spline. The flag says whether the sample times are already in ascending order.
/// </summary>
internal sealed class AkimaSpline
{
    private readonly CubicSpline spline;

    internal AkimaSpline(double[] x, double[] y, bool sorted)
    {
        spline = sorted ? CubicSpline.InterpolateAkimaSorted(x, y) : CubicSpline.InterpolateAkima(x, y);
    }

    /// <summary>The first derivative of the spline at t.</summary>
    internal double Differentiate(double t) => spline.Differentiate(t);
}
