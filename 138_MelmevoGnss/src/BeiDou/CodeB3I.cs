/*
 * Builds, once at type initialization, a ±1 spreading sequence of 10230 chips for each of the 37
 * generator tables. A shared sequence comes from a 13-stage register seeded with the all-ones
 * table. It is produced in two runs: 8190 chips, then the remaining 2040. Each satellite's own
 * register output is XORed chip by chip with that shared sequence. The bits are then mapped to
 * signed values, and each result is stored with its negation. The two public properties return
 * these same arrays, so callers all share one copy.
 */
using System;
using System.Linq;
using Melmevo.Utilities;

namespace Melmevo.Gnss.BeiDou;

/// <summary>
/// Provides methods to generate PRNs.
/// </summary>
public static class CodeB3I
{
    /// <summary>
    /// Register length shared by the seed table, every generator table and the ToArray conversions.
    /// </summary>
    private const int LFSRLength = 13;

    /// <summary>
    /// The seed state for the shared sequence. The literal is reversed before conversion, so its
    /// first listed element ends up last.
    /// </summary>
    private static readonly uint[] Init = Extensions.ToArray(new uint[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse(), LFSRLength);

    /// <summary>
    /// One start state per satellite, in satellite order, each reversed like Init. The count of
    /// rows sets NumOfGenerators and so the number of codes built.
    /// </summary>
    private static readonly uint[][] Generators = new[]
    {
        Extensions.ToArray(new uint[] { 1, 0, 1, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse(), LFSRLength), // sv 1
        Extensions.ToArray(new uint[] { 1, 1, 1, 1, 0, 0, 0, 1, 0, 1, 0, 1, 1 }.Reverse(), LFSRLength), // sv 2
        Extensions.ToArray(new uint[] { 1, 0, 1, 1, 1, 1, 0, 0, 0, 1, 0, 1, 0 }.Reverse(), LFSRLength), // sv 3
        Extensions.ToArray(new uint[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }.Reverse(), LFSRLength), // sv 4
        Extensions.ToArray(new uint[] { 1, 1, 0, 0, 1, 0, 0, 0, 1, 1, 1, 1, 1 }.Reverse(), LFSRLength), // sv 5
        Extensions.ToArray(new uint[] { 1, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0 }.Reverse(), LFSRLength), // sv 6
        Extensions.ToArray(new uint[] { 1, 1, 1, 1, 1, 1, 1, 0, 1, 0, 0, 1, 0 }.Reverse(), LFSRLength), // sv 7
        Extensions.ToArray(new uint[] { 1, 1, 1, 0, 1, 1, 1, 1, 1, 1, 1, 0, 1 }.Reverse(), LFSRLength), // sv 8
        Extensions.ToArray(new uint[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0 }.Reverse(), LFSRLength), // sv 9
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 0, 0, 0, 0, 1, 1, 0, 1, 1 }.Reverse(), LFSRLength), // sv 10
        Extensions.ToArray(new uint[] { 1, 1, 1, 0, 1, 0, 1, 1, 1, 0, 0, 0, 0 }.Reverse(), LFSRLength), // sv 11
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 1, 1, 0 }.Reverse(), LFSRLength), // sv 12
        Extensions.ToArray(new uint[] { 0, 1, 1, 0, 0, 1, 0, 0, 1, 0, 1, 0, 1 }.Reverse(), LFSRLength), // sv 13
        Extensions.ToArray(new uint[] { 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 1, 1, 0 }.Reverse(), LFSRLength), // sv 14
        Extensions.ToArray(new uint[] { 1, 0, 0, 0, 1, 1, 0, 0, 0, 1, 0, 0, 1 }.Reverse(), LFSRLength), // sv 15
        Extensions.ToArray(new uint[] { 1, 1, 1, 0, 0, 0, 1, 1, 1, 1, 1, 0, 0 }.Reverse(), LFSRLength), // sv 16
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 0, 1, 1, 0, 0, 0, 1, 0, 1 }.Reverse(), LFSRLength), // sv 17
        Extensions.ToArray(new uint[] { 0, 0, 0, 0, 0, 1, 1, 1, 0, 1, 1, 0, 0 }.Reverse(), LFSRLength), // sv 18
        Extensions.ToArray(new uint[] { 1, 0, 0, 0, 1, 0, 1, 0, 1, 0, 1, 1, 1 }.Reverse(), LFSRLength), // sv 19
        Extensions.ToArray(new uint[] { 0, 0, 0, 1, 0, 1, 1, 0, 1, 1, 1, 1, 0 }.Reverse(), LFSRLength), // sv 20
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 0, 0, 0, 1, 0, 1, 1, 0, 1 }.Reverse(), LFSRLength), // sv 21
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 1, 1, 0, 0, 0, 1, 0, 1, 0 }.Reverse(), LFSRLength), // sv 22
        Extensions.ToArray(new uint[] { 0, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 1, 1 }.Reverse(), LFSRLength), // sv 23
        Extensions.ToArray(new uint[] { 0, 0, 1, 1, 0, 0, 1, 1, 0, 0, 0, 1, 0 }.Reverse(), LFSRLength), // sv 24
        Extensions.ToArray(new uint[] { 0, 0, 1, 1, 1, 0, 1, 0, 0, 1, 0, 0, 0 }.Reverse(), LFSRLength), // sv 25
        Extensions.ToArray(new uint[] { 0, 1, 0, 0, 1, 0, 0, 1, 0, 1, 0, 0, 1 }.Reverse(), LFSRLength), // sv 26
        Extensions.ToArray(new uint[] { 1, 0, 1, 1, 0, 1, 1, 0, 1, 0, 0, 1, 1 }.Reverse(), LFSRLength), // sv 27
        Extensions.ToArray(new uint[] { 1, 0, 1, 0, 1, 1, 1, 1, 0, 0, 0, 1, 0 }.Reverse(), LFSRLength), // sv 28
        Extensions.ToArray(new uint[] { 0, 0, 0, 1, 0, 1, 1, 1, 1, 0, 1, 0, 1 }.Reverse(), LFSRLength), // sv 29
        Extensions.ToArray(new uint[] { 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse(), LFSRLength), // sv 30
        Extensions.ToArray(new uint[] { 0, 1, 1, 0, 1, 1, 0, 0, 0, 1, 1, 1, 1 }.Reverse(), LFSRLength), // sv 31
        Extensions.ToArray(new uint[] { 1, 0, 1, 0, 1, 1, 0, 0, 0, 1, 0, 0, 1 }.Reverse(), LFSRLength), // sv 32
        Extensions.ToArray(new uint[] { 1, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1 }.Reverse(), LFSRLength), // sv 33
        Extensions.ToArray(new uint[] { 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1, 0, 1 }.Reverse(), LFSRLength), // sv 34
        Extensions.ToArray(new uint[] { 1, 1, 0, 1, 0, 0, 1, 0, 1, 1, 1, 0, 1 }.Reverse(), LFSRLength), // sv 35
        Extensions.ToArray(new uint[] { 1, 1, 1, 1, 1, 0, 1, 1, 1, 0, 1, 0, 0 }.Reverse(), LFSRLength), // sv 36
        Extensions.ToArray(new uint[] { 0, 0, 1, 0, 1, 0, 1, 1, 0, 0, 1, 1, 1 }.Reverse(), LFSRLength)  // sv 37
    };

    /// <summary>
    /// Chips per code; every output array and the shared init buffer have this length.
    /// </summary>
    private const int MsgLength = 10230;

    /// <summary>
    /// The first run of the shared register covers this many chips. A second run from Init then
    /// supplies the final 10230 - 8190 = 2040.
    /// </summary>
    private const int InitPeriod = 8190;

    /// <summary>
    /// Feedback tap positions for the shared sequence register.
    /// </summary>
    private static readonly int[] InitTaps = new[] { 0, 2, 3, 12 };
    /// <summary>
    /// Feedback tap positions for the per-satellite registers, the same for every satellite.
    /// </summary>
    private static readonly int[] GeneratorTaps = new[] { 0, 4, 5, 6, 8, 9, 11, 12 };
    private static readonly int NumOfGenerators = Generators.Length;

    /// <summary>
    /// Indexed by zero-based PRN, so satellite 1 is row 0.
    /// </summary>
    private static readonly sbyte[][] signedCodes = new sbyte[NumOfGenerators][];
    /// <summary>
    /// Each element is the negation of the matching element in signedCodes.
    /// </summary>
    private static readonly sbyte[][] negatedSignedCodes = new sbyte[NumOfGenerators][];

    static CodeB3I()
    {
        // Left uninitialized because both loops below write every index from 0 to 10229 in order.
        byte[] init = GC.AllocateUninitializedArray<byte>(MsgLength);
        int initBit = 0;

        foreach (byte b in Init.LFSR(InitTaps, InitPeriod))
        {
            init[initBit++] = b;
        }

        // Writing continues at index 8190, so the two runs together must yield exactly MsgLength
        // bits.
        foreach (byte b in Init.LFSR(InitTaps, MsgLength - InitPeriod))
        {
            init[initBit++] = b;
        }

        // All rows are allocated up front, and the generating loop below fills them.
        for (int prn = 0; prn < NumOfGenerators; prn++)
        {
            signedCodes[prn] = GC.AllocateUninitializedArray<sbyte>(MsgLength);
            negatedSignedCodes[prn] = GC.AllocateUninitializedArray<sbyte>(MsgLength);
        }

        for (int prn = 0; prn < NumOfGenerators; prn++)
        {
            sbyte[] prnData = signedCodes[prn];
            sbyte[] negatedPrnData = negatedSignedCodes[prn];

            int initPos = 0;
            
            // Each satellite register is read for the full 10230 chips. initPos walks the shared
            // sequence in step with it.
            foreach (int bit in Generators[prn].LFSR(GeneratorTaps, MsgLength))
            {
                // Combines the shared chip with the satellite's chip; the result is 0 or 1.
                int negBit = init[initPos] ^ bit;

                // Maps bit b to 2b - 1, so 0 becomes -1 and 1 becomes +1.
                negBit <<= 1;
                negBit-- ;

                prnData[initPos] = (sbyte)negBit;
                // Opposite sign to the chip above: a 0 bit is stored here as +1, a 1 bit as -1.
                negatedPrnData[initPos] = (sbyte)(-negBit);

                initPos++;
            }
        }
    }

    /// <summary>
    /// Gets the signed (±1) codes for each satellite.
    /// </summary>
    public static sbyte[][] SignedCodes => CodeB3I.signedCodes;

    /// <summary>
    /// Gets the negated signed (±1) codes for each satellite.
    /// </summary>
    public static sbyte[][] NegatedSignedCodes => CodeB3I.negatedSignedCodes;
}
