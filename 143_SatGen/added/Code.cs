using System;

/// <summary>
/// Writes numbers into navigation message fields, one byte per bit, most significant bit first. Dec2Bin
/// writes two's complement, Dec2BinSgn sign and magnitude (the sign bit first, 1 for negative), as the
/// GLONASS message fields are given; doubles are rounded to the nearest whole number first.
/// </summary>
internal static class Code
{
    internal static ReadOnlySpan<byte> Dec2Bin(scoped ref long value, ref Span<byte> bits)
    {
        ulong word = unchecked((ulong)value);
        for (int i = bits.Length - 1; i >= 0; i--)
        {
            bits[i] = (byte)(word & 1);
            word >>= 1;
        }

        return bits;
    }

    internal static ReadOnlySpan<byte> Dec2Bin(scoped ref double value, ref Span<byte> bits)
    {
        long whole = (long)Math.Round(value, MidpointRounding.AwayFromZero);
        return Dec2Bin(ref whole, ref bits);
    }

    internal static ReadOnlySpan<byte> Dec2Bin(scoped ref int value, ref Span<byte> bits)
    {
        long whole = value;
        return Dec2Bin(ref whole, ref bits);
    }

    internal static void Dec2BinSgn(ref long value, ref Span<byte> bits)
    {
        if (bits.Length == 0)
        {
            return;
        }

        ulong magnitude = (ulong)Math.Abs(value);
        for (int i = bits.Length - 1; i >= 1; i--)
        {
            bits[i] = (byte)(magnitude & 1);
            magnitude >>= 1;
        }

        bits[0] = (byte)(value < 0 ? 1 : 0);
    }

    internal static void Dec2BinSgn(ref double value, ref Span<byte> bits)
    {
        long whole = (long)Math.Round(value, MidpointRounding.AwayFromZero);
        Dec2BinSgn(ref whole, ref bits);
    }
}
