/*
 * Scales a double to a signed 8-bit value. The cast truncates toward zero and negative inputs then
 * drop by one more, so -2.5 gives -3 and -0.5 gives -1. Results clamp to -128..127.
 */
using System.Runtime.CompilerServices;

internal sealed class Int8SampleWriter : SampleWriterBase
{
    private readonly double scale;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private int Quantize(in double value)
    {
        var scaled = value * scale;
        var sample = (int)scaled;
        if (scaled < 0)
        {
            if (--sample < -128)
            {
                sample = -128;
            }
        }
        else if (sample > 127)
        {
            sample = 127;
        }

        return sample;
    }
}
