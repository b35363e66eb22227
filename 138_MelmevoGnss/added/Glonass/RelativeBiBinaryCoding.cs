using System;

namespace Melmevo.Gnss.GLO;

/// <summary>
/// Relative bi-binary coding of a GLONASS navigation string into a span, for the message builders that name
/// it in this namespace: the coding of Melmevo.Gnss.Glonass.RelativeBiBinaryCoding, written into the output
/// (as many symbols as fit).
/// </summary>
public static class RelativeBiBinaryCoding
{
    /// <summary>Encodes the data bits (one byte per bit) into the output.</summary>
    public static void Encode(ref ReadOnlySpan<byte> data, ref Span<byte> output)
    {
        int i = 0;
        foreach (byte symbol in Melmevo.Gnss.Glonass.RelativeBiBinaryCoding.Encode(data.ToArray()))
        {
            if (i >= output.Length)
            {
                break;
            }

            output[i++] = symbol;
        }
    }
}
