/// <summary>
/// Four doubles kept together in one table entry: the spline kernels store a sine start value, its step to
/// the next sample, a cosine start value and its step (ValueA..ValueD in that order).
/// </summary>
internal readonly struct ValueQuad
{
    internal ValueQuad(double valueA, double valueB, double valueC, double valueD)
    {
        ValueA = valueA;
        ValueB = valueB;
        ValueC = valueC;
        ValueD = valueD;
    }

    internal double ValueA { get; }

    internal double ValueB { get; }

    internal double ValueC { get; }

    internal double ValueD { get; }
}
