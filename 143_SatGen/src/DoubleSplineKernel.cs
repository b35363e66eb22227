/*
 * Double-precision spline kernel: it evaluates cubic segments in Horner form and drives three
 * carrier oscillators from a 64-step sine/cosine table, interpolating linearly between steps. The
 * table is built once when the type initialises, and a raw pointer to it is kept so lookups skip
 * bounds checks. Each oscillator maps a phase in turns to a table position, interpolates sine and
 * cosine there, and adds a scaled rotation into the caller's i and q.
 */
using System;
using System.Runtime.CompilerServices;
using static System.Math;

internal struct DoubleSplineKernel : ISplineKernel<DoubleSplineKernel>
{
    private const int TableSize = 64;
    private const int QuarterTurn = 16;
    private const int HalfTurn = 32;
    private const int ThreeQuarterTurn = 48;

    private const double RadInc = 2 * PI / TableSize;

    private static PooledBuffer<ValueQuad> CreateSinCosOffets()
    {
        // The table has one entry beyond TableSize, and that entry restarts at angle zero.
        // Truncate yields index 64 only when the phase fraction rounds up to 1.0, and this entry
        // makes that index still read valid data.
        var span = new PooledBuffer<ValueQuad>(TableSize + 1);

            var data = span.AsSpan();

            var rad = RadInc;

            var sinOld = 0.0d;
            var cosOld = 1.0d;

            for (int i = 1; i <= data.Length; i++)
            {
                // Exact values at the quarter turns and the full turn stop SinCos rounding from
                // leaving tiny non-zero sines or cosines at those angles.
                var (opt, ope) = i switch
                {
                    QuarterTurn => (1.0d, 0.0d),
                    HalfTurn => (0.0d, -1.0d),
                    ThreeQuarterTurn => (-1.0d, 0.0d),
                    TableSize => (0.0d, 1.0d),
                    _ => SinCos(i * rad)
                };

                // Each entry holds the start sine, the sine step to the next angle, the start
                // cosine and the cosine step, so a lookup needs one multiply-add per value.
                data[i - 1] = new(sinOld, opt - sinOld, cosOld, ope - cosOld);

                sinOld = opt;
                cosOld = ope;
            }

        return span;
    }

    private static readonly PooledBuffer<ValueQuad> SinCosOffsets = CreateSinCosOffets();
    /// <summary>
    /// Static initialisers run in text order, so the buffer above exists before its Origin is read
    /// here.
    /// </summary>
    private static readonly unsafe ValueQuad* SinCosOffsetsRef = (ValueQuad*)SinCosOffsets.Origin;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    double ISplineKernel<DoubleSplineKernel>.InterpolateSnapshot(in CubicSegment cubic, in double u)
    {
        var x = cubic.QuadraticTerm + u * cubic.CubicTerm;
        var y = cubic.LinearTerm + u * x;

        return cubic.ConstantTerm + u * y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<DoubleSplineKernel>.CarrierOscillator(ref double i, ref double q, in double phase, in double amplitude)
    {
        // Only the fraction of the phase in turns matters. A phase of 2.3 gives 0.3, and Floor
        // makes -0.25 give 0.75. A fraction of 0.3 then reads entry 19 at 0.2 of a step.
        double intphase = Floor(phase), fractphase = phase - intphase;

        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = tmp3 * sincos.ValueB + sincos.ValueA;
        var ope = tmp3 * sincos.ValueD + sincos.ValueC;

        i = i - opt * amplitude;
        q = q + ope * amplitude;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<DoubleSplineKernel>.CarrierOscillatorF(ref double i, ref double q, in double phase, in double amplitude)
    {
        double intphase = Floor(phase), fractphase = phase - intphase;

        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = tmp3 * sincos.ValueB + sincos.ValueA;
        var ope = tmp3 * sincos.ValueD + sincos.ValueC;

        i = i + ope * amplitude;
        q = q + opt * amplitude;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    unsafe void ISplineKernel<DoubleSplineKernel>.CarrierOscillatorS(ref double i, ref double q, in double phase, in double amplitude, in double sin)
    {
        double intphase = Floor(phase), fractphase = phase - intphase;

        var tmp1 = TableSize * fractphase;
        var tmp2 = Truncate(tmp1);
        var tmp3 = tmp1 - tmp2;

        ref readonly var sincos = ref SinCosOffsetsRef[(int)tmp2];

        var opt = tmp3 * sincos.ValueB + sincos.ValueA;
        var ope = tmp3 * sincos.ValueD + sincos.ValueC;

        // This adds the complex product (cos + j·sine)(sin + j·amplitude) into (i, q).
        // CarrierOscillator gives the same result with the sin argument at zero, and
        // CarrierOscillatorF multiplies by amplitude alone.
        i = i + (ope * sin - opt * amplitude);
        q = q + (opt * sin + ope * amplitude);
    }
}
