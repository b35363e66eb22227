/*
 * Spline kernel matching DoubleSplineKernel, except that every multiply-add goes through
 * Math.FusedMultiplyAdd. Each step therefore rounds once, and results may differ from the plain
 * version in the last bits. A 65-entry sine/cosine table is built once when the type initialises
 * and is reached through a raw pointer. The oscillators turn a phase in turns into a table
 * position, interpolate between neighbouring entries, and accumulate a rotated, scaled value into
 * i and q.
 */
using System;
using System.Runtime.CompilerServices;
using static System.Math;

internal struct FusedSplineKernel : ISplineKernel<FusedSplineKernel>
{
    private const int TableSize = 64;
    private const int QuarterTurn = 16;
    private const int HalfTurn = 32;
    private const int ThreeQuarterTurn = 48;

    private const double RadInc = 2 * PI / TableSize;

    private static PooledBuffer<ValueQuad> CreateSinCosOffets()
    {
        // Entry 64 restarts at angle zero. It covers index 64, which Truncate yields only when the
        // phase fraction rounds up to 1.0.
        var span = new PooledBuffer<ValueQuad>(TableSize + 1);

            var data = span.AsSpan();

            var rad = RadInc;

            var sinOld = 0.0d;
            var cosOld = 1.0d;

            for (int i = 1; i <= data.Length; i++)
            {
                // Quarter-turn and full-turn angles get exact values instead of SinCos results.
                var (opt, ope) = i switch
                {
                    QuarterTurn => (1.0d, 0.0d),
                    HalfTurn => (0.0d, -1.0d),
                    ThreeQuarterTurn => (-1.0d, 0.0d),
                    TableSize => (0.0d, 1.0d),
                    _ => SinCos(i * rad)
                };

                data[i - 1] = new(sinOld, opt - sinOld, cosOld, ope - cosOld);

                sinOld = opt;
                cosOld = ope;
            }

        return span;
    }

    private static readonly PooledBuffer<ValueQuad> SinCosOffsets = CreateSinCosOffets();
    /// <summary>
    /// Text-order static initialisation guarantees that SinCosOffsets is built before its Origin is
    /// read.
    /// </summary>
    private static readonly unsafe ValueQuad* SinCosOffsetsRef = (ValueQuad*)SinCosOffsets.Origin;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    double ISplineKernel<FusedSplineKernel>.InterpolateSnapshot(in CubicSegment cubic, in double u)
    {
        // Horner evaluation: ((CubicTerm·u + QuadraticTerm)·u + LinearTerm)·u + ConstantTerm. Here
        // u is the offset from the segment's left knot, as the coefficients built by
        // SplineSegmentTable expect.
        var x = FusedMultiplyAdd(cubic.CubicTerm, u, cubic.QuadraticTerm);
        var y = FusedMultiplyAdd(x, u, cubic.LinearTerm);

        return FusedMultiplyAdd(y, u, cubic.ConstantTerm);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<FusedSplineKernel>.CarrierOscillator(ref double i, ref double q, in double phase, in double amplitude)
    {
        double intphase = Floor(phase), fractphase = phase - intphase;

        // Table position: a fraction of 0.75 gives 48.0, which is exactly entry 48 with a zero
        // interpolation weight.
        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = FusedMultiplyAdd(sincos.ValueB, tmp3, sincos.ValueA);
        var ope = FusedMultiplyAdd(sincos.ValueD, tmp3, sincos.ValueC);

        // i gains -sine·amplitude and q gains cosine·amplitude, which is j·amplitude rotated by
        // the phase.
        i = FusedMultiplyAdd(-opt, amplitude, i);
        q = FusedMultiplyAdd(ope, amplitude, q);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<FusedSplineKernel>.CarrierOscillatorF(ref double i, ref double q, in double phase, in double amplitude)
    {
        double intphase = Floor(phase), fractphase = phase - intphase;

        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = FusedMultiplyAdd(sincos.ValueB, tmp3, sincos.ValueA);
        var ope = FusedMultiplyAdd(sincos.ValueD, tmp3, sincos.ValueC);

        i = FusedMultiplyAdd(ope, amplitude, i);
        q = FusedMultiplyAdd(opt, amplitude, q);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<FusedSplineKernel>.CarrierOscillatorS(ref double i, ref double q, in double phase, in double amplitude, in double sin)
    {
        double intphase = Floor(phase), fractphase = phase - intphase;

        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = FusedMultiplyAdd(sincos.ValueB, tmp3, sincos.ValueA);
        var ope = FusedMultiplyAdd(sincos.ValueD, tmp3, sincos.ValueC);

        // The inner call adds the product with the sin argument first and the outer call adds the
        // amplitude product. Together they accumulate (cos + j·sine)(sin + j·amplitude) with one
        // rounding per fused step.
        i = FusedMultiplyAdd(-opt, amplitude, FusedMultiplyAdd(ope, sin, i));
        q = FusedMultiplyAdd(ope, amplitude, FusedMultiplyAdd(opt, sin, q));
    }
}
