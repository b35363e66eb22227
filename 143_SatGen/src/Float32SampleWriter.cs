/*
 * Converts a double sample to float by multiplying by the writer's scale and clamping to [-1, 1];
 * for example, 0.6 with scale 2 gives 1.
 */
using System.Runtime.CompilerServices;

internal sealed class Float32SampleWriter : SampleWriterBase
{
    private readonly double scale;

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private float Quantize(in double value)
    {
        var scaled = value * scale;
        if (scaled < -1)
        {
            scaled = -1;
        }

        if (scaled > 1)
        {
            scaled = 1;
        }

        return (float)scaled;
    }
}
