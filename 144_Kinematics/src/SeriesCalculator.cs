/*
 * Computes two series sums for a value, and caches the sums for a constant's square root along
 * with small arithmetic helpers. Static fields initialize once, in declaration order, and the
 * properties only read them back, so the series is evaluated at type initialization.
 */
using System;
using System.Diagnostics;
using Melmevo.Maths;

internal static class SeriesCalculator
{
    private const double Threshold = 2.0;

    public static double FirstResult
    {
        [DebuggerStepThrough]
        get => firstResult;
    }

    public static double SecondResult
    {
        [DebuggerStepThrough]
        get => secondResult;
    }

    public static double SqrtConstant
    {
        [DebuggerStepThrough]
        get => sqrtConstant;
    }

    public static double InverseSqrtConstant
    {
        [DebuggerStepThrough]
        get => inverseSqrtConstant;
    }

    public static double ScaledSqrtConstant
    {
        [DebuggerStepThrough]
        get => scaledSqrtConstant;
    }

    /// <summary>
    /// Unlike the cached properties, this one calls Constants again on every read.
    /// </summary>
    public static double Seventeen
    {
        [DebuggerStepThrough]
        get => Constants.GetDouble(17);
    }

    public static double Reciprocal(in double a)
    {
        return Constants.GetDouble(1) / a;
    }

    public static double Square(in double a)
    {
        return a * a;
    }

    public static double SquareRoot(in double a)
    {
        return Math.Sqrt(a);
    }

    public static double ScaleByOne(in double a)
    {
        return Constants.GetDouble(1) * a;
    }

    public static double Double(in double a)
    {
        return a + a;
    }

    /// <summary>
    /// Builds two running sums from powers of a, the first starting at a and the second at a^3
    /// times a constant. Each pass makes four terms; each numerator is the previous one times a^2,
    /// each denominator is h (multiplied by i at every step) times j (raised by 2 at every step),
    /// and each sum gains a later term minus an earlier one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static (double t, double f) ComputeSeriesTerms(in double a)
    {
        var g = Constants.GetDouble(14);
        var h = Constants.GetDouble(10);
        var i = Constants.GetInt(2);
        var j = Constants.GetInt(3);
        var b = a;
        var c = a * a; // x^2
        var r = c * a * Constants.GetDouble(5);
        // g becomes the negated total change of both sums, so looping continues only while that
        // exceeds the bound; g's starting value decides whether any pass runs.
        while (g > Constants.GetDouble(18))
        {
            j += Constants.GetInt(2);
            var d = h;
            var e = i;
            i = e + Constants.GetInt(0);
            h = d * e;
            // Later numerators reuse v1 by multiplying by c instead of calling IntPow again.
            var v1 = FastMath.IntPow(a, j);
            var s3 = v1 / (h * j);
            j += Constants.GetInt(2);
            var d1 = h;
            var e1 = i;
            i = e1 + Constants.GetInt(0);
            h = d1 * e1;
            var p4 = v1 * c;
            var s4 = p4 / (h * j);
            j += Constants.GetInt(2);
            var d2 = h;
            var e2 = i;
            i = e2 + Constants.GetInt(0);
            h = d2 * e2;
            var p5 = p4 * c;
            var s5 = p5 / (h * j);
            j += Constants.GetInt(2);
            var d3 = h;
            var e3 = i;
            i = e3 + Constants.GetInt(0);
            h = d3 * e3;
            var p7 = p5 * c;
            var s7 = p7 / (h * j);
            var v6 = s5 - s3;
            b += v6;
            var v7 = s7 - s4;
            r += v7;
            g = -v6 - v7;
        }

        return (b, r);
    }

    /// <summary>
    /// Must stay above firstResult and secondResult, because static fields initialize in textual
    /// order and a lower position would pass zero to the series.
    /// </summary>
    private static readonly double sqrtConstant = Math.Sqrt(Constants.GetDouble(19));

    /// <summary>
    /// The whole series runs twice, once for each component.
    /// </summary>
    private static readonly double firstResult = ComputeSeriesTerms(in sqrtConstant).Item1;

    private static readonly double secondResult = ComputeSeriesTerms(in sqrtConstant).Item2;

    private static readonly double inverseSqrtConstant = Constants.GetDouble(1) / sqrtConstant;

    private static readonly double scaledSqrtConstant = Constants.GetDouble(17) * sqrtConstant;
}
