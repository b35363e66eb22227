/*
 * Builds piecewise cubic Hermite curves whose knot slopes use Akima-style weighting.
 * SplineSegmentTable works in double: it computes one slope per knot, then turns each interval
 * into a CubicSegment whose coefficients are in powers of the offset from the interval's left
 * knot. DecimalSplineTable computes the same slopes in decimal but stores the running integral at
 * each knot, so GetDifference gives the area between two knots. Both borrow scratch arrays from
 * PinnedBufferCache and return them, and the decimal table holds its result array until Dispose.
 */
using System;
using System.Runtime.CompilerServices;
using Melmevo.Maths;
using static System.Math;

/// <summary>
/// These are the coefficients of one interval's cubic, and the constructor takes them highest power
/// first.
/// </summary>
internal readonly struct CubicSegment
{
    private readonly double s_value1;
    private readonly double s_value2;
    private readonly double s_value3;
    private readonly double s_value4;
    /// <summary>
    /// Creates a new instance of the Hermite Spline
    /// </summary>
    public CubicSegment(double value1, double value2, double value3, double value4)
    {
        s_value1 = value1;
        s_value2 = value2;
        s_value3 = value3;
        s_value4 = value4;
    }

    
    public double CubicTerm => s_value1;
    
    public double QuadraticTerm => s_value2;

    
    public double LinearTerm => s_value3;
    
    public double ConstantTerm => s_value4;
}

internal readonly unsafe struct SplineSegmentTable
{
    private readonly CubicSegment* s_values;

    public const int Order = 5;
    public const int Continuity = 2;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public SplineSegmentTable(double[] xs, double[] ys, PinnedBufferCache allocator)
    {
        var ds = CalculateBackwardDifference(xs, ys, allocator);
        s_values = CalculateHSAkimaSpline(xs, ys, ds, allocator);

        allocator.ReturnDoubleArray(ds);
    }

    internal CubicSegment* Segments => s_values;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    static CubicSegment* CalculateHSAkimaSpline(double[] xs, double[] ys, double[] ts, PinnedBufferCache allocator)
    {
        var results = allocator.TakePinnedArray(xs.Length - 1, out CubicSegment* segments);

        for (int i = 0; i < results.Length; i++)
        {
            int j = i + 1;

            // h is the true interval width, so the coefficients are in x units and u runs from 0
            // to h.
            var h = xs[j] - xs[i];

            var t1 = ts[i];
            var t2 = ts[j];

            var t3 = (t1 + t2) * h;
            var v1 = ys[i];
            var v2 = ys[j] - v1;
            var twov2 = v2 + v2;

            var hh = h * h;

            var c3 = (twov2 + v2 - t1 * h - t3) / hh;
            var c0 = (t3 - twov2) / (h * hh);

            results[i] = new(c0, c3, t1, v1);
        }

        return segments;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    static double[] CalculateBackwardDifference(double[] xs, double[] ys, PinnedBufferCache allocator)
    {
        var n = xs.Length;
        // diffs contains the initial (forward) differences
        var diffs = allocator.TakeDoubleArray(n);
        var ds = allocator.TakeDoubleArray(n);

        double t2 = ys[1];
        // Every slope is scaled by the first interval only, so xs must be evenly spaced for these
        // values to be true slopes.
        var rx = 1d / (xs[1] - xs[0]);

        var d = (t2 - ys[0]) * rx;

        diffs[0] = d;

        ds[0] = 0d;

        int i;
        for (i = 1;  i < n - 1; i++)
        {
            var y = ys[i + 1];
            var bd = (y - t2) * rx;
            diffs[i] = bd;

            // ds[i] is how much the slope changes at knot i. The weighting below reads only
            // indices 1 to n−2.
            ds[i] = Abs(bd - d);
            d = bd;
            t2  = y;
        }

        var hs = allocator.TakeDoubleArray(n);

        var t1 = diffs[1];

        // Interior knots 2 to n−3 weight each neighbouring slope by the slope change on the far
        // side. Example: diffs[j−1] 1, diffs[j] 3, ds[j+1] 2 and ds[j−1] 0 give (2·1 + 0·3)/2 = 1.
        for (int j = 2; j < hs.Length - 2; j++)
        {
            var v = diffs[j];
            var ds2 = ds[j + 1];
            var ds1 = ds[j - 1];

            // When both changes are near zero the weights would give 0/0, so the two slopes are
            // averaged instead.
            if (FastMath.AlmostEquals(ds1, 0d) && FastMath.AlmostEquals(ds2, 0d))
            {
                hs[j] = (t1 + v) * 0.5d;
            }
            else
            {
                hs[j] = (ds2 * t1 + ds1 * v) / (ds2 + ds1);
            }

            t1 = v;
        }

        allocator.ReturnDoubleArray(diffs);
        allocator.ReturnDoubleArray(ds);

        (t1, t2) = Interpolant(xs, ys, 0);
        hs[0] = t1;
        hs[1] = t2;

        (t1, t2) = Interpolant(xs, ys, n - 2, n - 3);
        hs[hs.Length - 2] = t1;
        hs[hs.Length - 1] = t2;

        return hs;
    }

    /// <summary>
    /// Fits m0 + c2·x + c3·x² through three points starting at index, with x measured from xk. It
    /// returns the derivative 2·c3·x + c2 at xs[i] and xs[i+1]. Example: xs 0, 1, 2 and ys 0, 1, 4
    /// give t0 1, c3 1 and c2 0, so the slopes are 0 and 2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    static (double, double) Interpolant(double[] xs, double[] ys, int i, int index = 0)
    {
        // this calculates the interpolant coefficients

        double m0 = ys[index];
        double xk = xs[index];

        index += 1;
        double m1 = ys[index];
        double h0 = xs[index] - xk;
        index += 1;
        double m2 = ys[index];
        double h1 = xs[index] - xk;
        double t0 = (m1 - m0) / h0;
        double c3 = ((m2 - m0) / h1 - t0) / (h1 - h0);
        double c2 = t0 - c3 * h0;

        // evaluate the derivative of the polynomial
        var x0 = xs[i] - xk;
        double p1 = c3 * x0 + c3 * x0 + c2;
        var x1 = xs[i + 1] - xk;
        double p2 = c3 * x1 + c3 * x1 + c2;

        return (p1, p2);
    }
}

internal readonly struct DecimalSplineTable : IDisposable
{
    /// <summary>
    /// _value[k] is the integral of the spline from xs[0] to xs[k].
    /// </summary>
    private readonly decimal[] _value;
    private readonly PinnedBufferCache s_allocator;

    public const int Order = 5;
    public const int Continuity = 2;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public DecimalSplineTable(decimal[] xs, decimal[] ys, PinnedBufferCache allocator)
    {
        s_allocator = allocator;
        var ds = Create(xs, ys, allocator);
        _value = CreateOut(xs, ys, ds, allocator);

        allocator.ReturnDecimalArray(ds);
    }

    /// <summary>
    /// Returns the area between knot indices x0 and x1, which is negative when x1 &lt; x0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    public decimal GetDifference(in int x0, in int x1) => _value[x1] - _value[x0];

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    static decimal[] CreateOut(decimal[] xs, decimal[] ys, decimal[] hs, PinnedBufferCache allocator)
    {

        var results = allocator.TakeDecimalArray(xs.Length);
        results[0] = 0.0m;
        for (int i = 0; i < xs.Length - 1; i++)
        {
            int j = i + 1;
            decimal h = xs[j] - xs[i];

            decimal t1 = hs[i];
            decimal t2 = hs[j];
                
            decimal s0 = (t1 + t2) * h;

            decimal value = ys[i];
            decimal value2 = ys[j] - value;
            // value3 is the cubic coefficient times h³ and value5 the quadratic coefficient times
            // h². value6·h is the interval's integral: the 0.5, one-third and 0.25 weights
            // integrate s, s² and s³. Example: ys 1 and 1, slopes 0 and h 1 give value6 = 1, so
            // each interval adds 1.
            decimal value3 = s0 - value2 - value2;
            decimal value4 = t1 * h;
            decimal value5 = value2 - value4 - value3;
            decimal value6 = value + 0.5m * value4 + 0.3333333333333333333333333333m * value5 + 0.25m * value3;

            decimal x = results[i] + h * value6;

            results[j] = x;
        }

        return results;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    static decimal[] Create(decimal[] xs, decimal[] ys, PinnedBufferCache allocator)
    {
        // Same slope computation as CalculateBackwardDifference, done in decimal, including the
        // even-spacing requirement.
        var n = xs.Length;
            
        // diffs contains the initial (forward) differences
        var diffs = allocator.TakeDecimalArray(n);
        var ds = allocator.TakeDecimalArray(n);

        decimal t2 = ys[1];
        var rx = 1.0m / (xs[1] - xs[0]);

        var d = (t2 - ys[0]) * rx;

        diffs[0] = d;

        ds[0] = 0m;

        int i;
        for (i = 1;  i < n - 1; i++)
        {
            var y = ys[i + 1];
            var bd = (y - t2) * rx;
            diffs[i] = bd;

            ds[i] = Abs(bd - d);
            d = bd;
            t2 = y;
        }

        var hs = allocator.TakeDecimalArray(n);

        var t1 = diffs[1];

        for (int j = 2; j < hs.Length - 2; j++)
        {
            var v = diffs[j];
            var ds2 = ds[j + 1];
            var ds1 = ds[j - 1];

            if(FastMath.AlmostEquals(ds1, 0.0m) && FastMath.AlmostEquals(ds2, 0.0m))
            {
                hs[j] = (t1 + v) * 0.5m;
            }
            else
            {
                hs[j] = (ds2 * t1 + ds1 * v) / (ds2 + ds1);
            }

            t1 = v;
        }

        allocator.ReturnDecimalArray(diffs);
        allocator.ReturnDecimalArray(ds);

        (t1, t2) = Interpolant(xs, ys, 0);
        hs[0] = t1;
        hs[1] = t2;

        (t1, t2) = Interpolant(xs, ys, n - 2, n - 3);
        hs[hs.Length - 2] = t1;
        hs[hs.Length - 1] = t2;

        return hs;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    static (decimal, decimal) Interpolant(decimal[] xs, decimal[] ys, int i, int index = 0)
    {
        // this calculates the interpolant coefficients

        decimal m0 = ys[index];
        decimal xk = xs[index];

        index += 1;
        decimal m1 = ys[index];
        decimal h0 = xs[index] - xk;
        index += 1;
        decimal m2 = ys[index];
        decimal h1 = xs[index] - xk;
        decimal t0 = (m1 - m0) / h0;
        decimal c3 = ((m2 - m0) / h1 - t0) / (h1 - h0);
        decimal c2 = t0 - c3 * h0;

        // evaluate the derivative of the polynomial
        decimal x0 = xs[i] - xk;
        decimal p1h02 = c3 * x0;
        decimal p1 = p1h02 + p1h02 + c2;
        decimal x1 = xs[i + 1] - xk;
        decimal p2h03 = c3 * x1;
        decimal p2 = p2h03 + p2h03 + c2;

        return (p1, p2);
    }

    public void Dispose()
    {
        // Hands the integral array back to the cache, so the table must not be read after this.
        s_allocator.ReturnDecimalArray(_value);
        GC.SuppressFinalize(this);
    }
}
