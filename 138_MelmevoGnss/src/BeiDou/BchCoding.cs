using System;
using System.Runtime.CompilerServices;

namespace Melmevo.Gnss.BeiDou;

/// <summary>
/// Provides BCH coding functionality.
/// </summary>
public static class BchCoding
{
    /// <summary>
    /// Encodes a set of 11 bits using BCH (15, 11, 1).
    /// </summary>
    /// <param name="data">Input data which represents 11 on/off bits.</param>
    /// <returns>Encoded data.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static byte[] Encode(Span<byte> data)
    {
        // Layout is the 11 data bits unchanged, then 4 check bits; caller must supply at least 11
        // bytes, each 0 or 1.
        byte[] output = new byte[15];

        // Four-stage shift register; s13 is the oldest stage and feeds back into the input.
        int s10 = 0;
        int s11 = 0;
        int s12 = 0;
        int s13 = 0;

        for (int i = 0; i < 11; i++)
        {
            byte current = data[i];
            output[i] = current;

            int input = current ^ s13;

            s13 = s12;
            s12 = s11;

            // Feedback enters stage 0 and also stage 1 via this XOR, so the divisor has taps at
            // x^0, x^1 and x^4.
            s11 = input ^ s10;
            s10 = input;
        }

        // Remainder is emitted oldest stage first, so the check bits follow s13, s12, s11, s10 in
        // that order.
        output[11] = (byte)s13;
        output[12] = (byte)s12;
        output[13] = (byte)s11;
        output[14] = (byte)s10;

        return output;
    }

    /// <summary>
    /// Encodes 2x 11 bits using BCH (15, 11, 1), interleaving the 2 15 bit outputs.
    /// </summary>
    /// <param name="data">Input data which represents 22 on/off bits.</param>
    /// <returns>Encoded data.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static byte[] EncodeInterleaved(Span<byte> data)
    {
        byte[] encodedD1 = Encode(data.Slice(0, 11));
        byte[] encodedD2 = Encode(data.Slice(11, 11));

        // Output is 30 bytes: the two 15-bit codewords alternate, block 1 on even indexes and
        // block 2 on odd ones.
        byte[] returnData = new byte[encodedD1.Length * 2];
        int ptr = 0;

        for (int i = 0; i < encodedD1.Length; i++)
        {
            returnData[ptr++] = encodedD1[i];
            returnData[ptr++] = encodedD2[i];
        }

        return returnData;
    }
}
