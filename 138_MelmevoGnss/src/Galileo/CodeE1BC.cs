/*
 * Builds, once in the static constructor, sampled signed waveforms for every primary code index of
 * CodeE1B, pairing each E1B code with the E1C code of the same index. Each code is used plain or
 * negated, which gives four variants per index. Each chip pair selects one of four 12-sample
 * patterns, so every variant holds 4092 × 12 = 49104 samples.
 */
using System;

namespace Melmevo.Gnss.Galileo;

public static class CodeE1BC
{
    private const sbyte HighAmplitude = 117;
    private const sbyte LowAmplitude = 37;
    private const int SamplesPerChip = 12;
    private const int CodeLength = 4092;
    /// <summary>
    /// Indexed by (E1B chip &lt;&lt; 1) | E1C chip; rows 0 and 3 are sign-flipped low-amplitude
    /// alternations, and rows 1 and 2 are sign-flipped high-amplitude half-chip steps.
    /// </summary>
    private static readonly sbyte[][] chipWaveforms;
    /// <summary>
    /// Laid out as [code index][variant 0–3][sample].
    /// </summary>
    private static readonly sbyte[][][] modulationCodes;
    static CodeE1BC()
    {
        chipWaveforms = new sbyte[][]
        {
            new sbyte[]
            {
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37
            },
            new sbyte[]
            {
                117,
                117,
                117,
                117,
                117,
                117,
                -117,
                -117,
                -117,
                -117,
                -117,
                -117
            },
            new sbyte[]
            {
                -117,
                -117,
                -117,
                -117,
                -117,
                -117,
                117,
                117,
                117,
                117,
                117,
                117
            },
            new sbyte[]
            {
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37,
                -37,
                37
            }
        };

        sbyte[][][] value = new sbyte[CodeE1B.PrimaryCodes.Length][][];
        modulationCodes = value;

        int sampleCount = CodeLength * SamplesPerChip;
        int length = CodeE1B.PrimaryCodes.Length;
        for (int j = 0; j < length; j++)
        {
            byte[][] array = new byte[2][] { CodeE1B.PrimaryCodes[j], CodeE1B.NegatedPrimaryCodes[j] };
            byte[][] array2 = new byte[2][] { CodeE1C.PrimaryCodes[j], CodeE1C.NegatedPrimaryCodes[j] };
            sbyte[][] array3 = new sbyte[4][];
            value[j] = array3;
            for (int i = 0; i < 4; i++)
            {
                // Bit 1 of i selects the negated E1B code and bit 0 the negated E1C code, so i = 2
                // pairs negated E1B with plain E1C.
                byte[] array4 = array[i >> 1];
                byte[] array5 = array2[i & 1];
                // Left uninitialized because the chip loop writes all 49104 entries.
                sbyte[] array6 = GC.AllocateUninitializedArray<sbyte>(sampleCount, pinned: false);
                array3[i] = array6;
                int num = 0;
                for (int k = 0; k < CodeLength; k++)
                {
                    // For example, E1B chip 1 and E1C chip 0 give index 2, which emits six -117
                    // samples and then six 117 samples.
                    int num2 = (array4[k] << 1) | array5[k];
                    sbyte[] array8 = chipWaveforms[num2];
                    for (int l = 0; l < SamplesPerChip; l++)
                    {
                        array6[num++] = array8[l];
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the shared arrays themselves, so a write through this property changes the table for
    /// every caller.
    /// </summary>
    public static sbyte[][][] ModulationCodes
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            return modulationCodes;
        }
    }
}
