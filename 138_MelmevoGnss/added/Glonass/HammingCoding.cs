using System;

namespace Melmevo.Gnss.GLO;

/// <summary>
/// The check bits of a GLONASS navigation string (GLONASS ICD): a Hamming code over the data bits with one
/// more check bit for the whole word. The data bit at position k of the string (the first data bit is
/// position 9, as the ICD numbers them after the eight check bits) is the k-th position of the Hamming code
/// that is no power of two; check bit j (j = 1..7) is the parity of the data bits whose Hamming position has
/// bit j-1 set, and check bit 8 is the parity of all data and check bits.
/// </summary>
public static class HammingCoding
{
    /// <summary>Writes the check bits (one byte per bit) of the data bits (one byte per bit).</summary>
    public static void GetCheckBits(ref ReadOnlySpan<byte> data, ref Span<byte> checkBits)
    {
        int count = Math.Min(checkBits.Length, 8);
        int hammingChecks = Math.Max(0, count - 1);
        for (int j = 0; j < count; j++)
        {
            checkBits[j] = 0;
        }

        int position = 1;
        int total = 0;
        for (int i = 0; i < data.Length; i++)
        {
            position++;
            while ((position & (position - 1)) == 0)
            {
                position++;
            }

            int bit = data[i] & 1;
            total ^= bit;
            for (int j = 0; j < hammingChecks; j++)
            {
                if ((position & (1 << j)) != 0)
                {
                    checkBits[j] ^= (byte)bit;
                }
            }
        }

        if (count == 8)
        {
            for (int j = 0; j < hammingChecks; j++)
            {
                total ^= checkBits[j];
            }

            checkBits[7] = (byte)total;
        }
    }
}
