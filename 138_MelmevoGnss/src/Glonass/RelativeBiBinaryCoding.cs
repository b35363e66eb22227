using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Melmevo.Gnss.Glonass;


/// <summary>
/// Provides methods for encoding and decoding data using the Relative Bi-binary protocol.
/// </summary>
public static class RelativeBiBinaryCoding
{
    /// <summary>
    /// Encodes a sequence of bytes using the Relative Bi-binary protocol.
    /// </summary>
    /// <param name="dataSequence">The data sequence to write</param>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static IEnumerable<byte> Encode(IEnumerable<byte> dataSequence)
    {
        // Output stays lazy, so each enumeration re-reads dataSequence from the start. Example:
        // input 1,0,1 yields 1,1,0 then the closing 1.
        unchecked
        {
            byte accumulator = 0;

            foreach (byte data in dataSequence)
            {
                accumulator ^= data;
                yield return accumulator;
            }

            // Flips only the low bit of the last output. An empty input still yields this single
            // byte, value 1.
            yield return (byte)(accumulator ^ (byte)1);//Stop bit at the end
        }
    }



    /// <summary>
    /// Decodes a sequence of bytes using the Relative Bi-binary protocol. 
    /// </summary>
    public static IReadOnlyList<byte> Decode(IReadOnlyList<byte> dataSequence)
    {
        // One decoded value per sample pair, so with an odd count the last sample is dropped.
        // Example: 7 samples give 3 values.
        int skip = dataSequence.Count >> 1;

        //Copy all the even bytes to an intermediate buffer.
        byte[] intermediate = new byte[skip];
        {
            for (int i = 0; i < intermediate.Length; i++)
            {
                intermediate[i] = dataSequence[i << 1];
            }
        }

        //Now XOR the data sequence with itself one step back.
        byte[] bytes = new byte[skip];
        // The first value has no predecessor to difference against, so it is always zero.
        bytes[0] = byte.MinValue;
        for (int i = 1; i < bytes.Length; i++)
        {
            bytes[i] = (byte)(intermediate[i] ^ intermediate[i - 1]);
        }

        return bytes;
    }





}
