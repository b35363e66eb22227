/*
 * Computes the sine and cosine of an angle and of its second, third and fourth multiples once,
 * when the object is built. Read-only properties then return the eight values, so callers reuse
 * them without calling SinCos again.
 */
using System;

internal sealed class HarmonicTerms
{
    private readonly double _sinFirst;
    private readonly double _cosFirst;
    private readonly double _sinSecond;
    private readonly double _cosSecond;
    private readonly double _sinThird;
    private readonly double _cosThird;
    private readonly double _sinFourth;
    private readonly double _cosFourth;

    public HarmonicTerms(in double x)
    {
        var temp = x;
        (_sinFirst, _cosFirst) = SinCos(temp);
        temp = x + x;
        (_sinSecond, _cosSecond) = SinCos(temp);
        // Multiples are built by repeated addition, and the fourth reuses this triple as 3x + x.
        temp = x + x + x;
        (_sinThird, _cosThird) = SinCos(temp);
        (_sinFourth, _cosFourth) = SinCos(temp + x);
    }

    public double SinFirst => _sinFirst;
    public double CosFirst => _cosFirst;
    public double SinSecond => _sinSecond;
    public double CosSecond => _cosSecond;
    public double SinThird => _sinThird;
    public double CosThird => _cosThird;
    public double SinFourth => _sinFourth;
    public double CosFourth => _cosFourth;
}
