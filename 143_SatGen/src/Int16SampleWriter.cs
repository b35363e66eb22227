/*
 * Scales a double to a signed 16-bit value. The cast truncates toward zero and negative inputs
 * then drop by one more, so -2.5 gives -3 and -0.5 gives -1. Results clamp to -32768..32767.
 */
using System.Runtime.CompilerServices;

internal sealed class Int16SampleWriter : SampleWriterBase
{
    private readonly double scale;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private int Quantize(in double value)
    {
        var scaled = value * scale;
        var sample = (int)scaled;
        if (scaled < 0)
        {
            if (--sample < -32768)
            {
                sample = -32768;
            }
        }
        else if (sample > 32767)
        {
            sample = 32767;
        }

        return sample;
    }
}
