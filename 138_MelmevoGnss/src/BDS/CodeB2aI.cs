using Melmevo.Utilities;
using System;
using System.Linq;

namespace Melmevo.Gnss.BDS
{
    /// <summary>
    /// Defines the code sequences used in B2ad signals
    /// </summary>
    public static class CodeB2aI
    {
        /// <summary>
        /// The length of the primary code in chips
        /// </summary>
        private const int CodeLength = 10230;

        /// <summary>
        /// The length of the secondary code
        /// </summary>
        private const int SecondaryCodeLength = 5;

        /// <summary>
        /// The number of stages in the code generator registers
        /// </summary>
        private const int RegisterLength = 13;

        /// <summary>
        /// Code generator polynomial
        /// </summary>
        private static readonly uint[] B2aCodeGeneratorPolynomial = new uint[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse().ToArray(13);

        /// <summary>
        /// Second generator polynomial
        /// </summary>
        private static readonly uint[][] B2aSecondGeneratorPolynomial = {
            new uint[] { 1, 0, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 0, 0, 0, 1, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 0, 1, 0, 1, 0, 1, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 1, 1, 0, 1, 0, 1, 1, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 1, 1, 1, 1, 0, 1, 1, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 0, 1, 1, 1, 1, 1, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 0, 1, 1, 1, 1, 0, 1, 1, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 0, 0, 1, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 0, 1, 0, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 0, 1, 0, 1, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 0, 1, 0, 1, 1, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 1, 0, 1, 0, 0, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 0, 1, 1, 1, 1, 0, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 1, 0, 0, 1, 1, 1, 1, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 1, 1, 0, 1, 0, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 0, 1, 1, 0, 1, 1, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 0, 1, 1, 0, 0, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 1, 0, 1, 1, 0, 1, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 1, 1, 1, 1, 0, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 0, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 0, 0, 1, 1, 1, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 1, 0, 1, 0, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 1, 1, 0, 0, 1, 0, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 1, 1, 0, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 1, 1, 1, 0, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 0, 1, 1, 1, 1, 1, 1, 1, 0, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 0, 1, 0, 0, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 0, 1, 0, 1, 1, 0, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 1, 0, 0, 0, 1, 1, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 1, 1, 0, 1, 0, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 1, 1, 0, 1, 1, 0, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 0, 1, 1, 1, 0, 1, 0, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 1, 0, 0, 1, 0, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 1, 0, 0, 1, 1, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 1, 0, 1, 1, 0, 0, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 1, 1, 0, 1, 0, 1, 0, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 0, 0, 0, 1, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 0, 1, 0, 0, 0, 0, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 0, 1, 0, 0, 0, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 0, 1, 0, 1, 0, 1, 0, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 1, 0, 0, 1, 1, 1, 0, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 0, 1, 1, 0, 0, 1, 0, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 0, 1, 0, 0, 1, 0, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 1, 1, 0, 1, 1, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 1, 1, 1, 1, 1, 0, 0, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 0, 1, 1, 1, 1, 1, 1, 1, 1 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 1, 1, 1, 1, 0, 1, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0 }.Reverse().ToArray(13),
            new uint[] { 1, 1, 0, 1, 1, 1, 1, 1, 1, 0, 1, 0, 1 }.Reverse().ToArray(13),
            new uint[] { 0, 0, 0, 1, 1, 1, 1, 0, 1, 0, 0, 1, 0 }.Reverse().ToArray(13)
        };

        /// <summary>
        /// The number of chips produced by the first code generator before it is wrapped
        /// </summary>
        private const int GeneratorCodeLength = 8190;

        /// <summary>
        /// 4th & 10th stages of the code generator polynomial for B2a
        /// </summary>
        private static readonly int[] B2aCodeTapStage = new[] { 0, 4, 10, 12 };

        /// <summary>
        /// 2nd & 4th, 8th, 10th, 11th, 12th stages of code generator polynomial for B2a
        /// </summary>
        private static readonly int[] B2aCodeSecondTapStage = new[] { 2, 4, 8, 10, 11, 12 };

        /// <summary>
        /// The number of satellites that have codes defined
        /// </summary>
        public const int SatCount = 63;

        /// <summary>
        /// The B2a primary codes for the satellites
        /// </summary>
        private static readonly sbyte[][] B2aSatPrimaryCodes = new sbyte[SatCount][];

        /// <summary>
        /// The B2a primary codes for the satellites, with negation
        /// </summary>
        private static readonly sbyte[][] B2aSatPrimaryNegCodes = new sbyte[SatCount][];

        /// <summary>
        /// Initializes the <see cref="CodeB2aI"/> class.
        /// </summary>
        static CodeB2aI()
        {
            // Phase 1 - Generate the B2a code generator
            Span<byte> tempCode = GC.AllocateUninitializedArray<byte>(CodeLength);
            // Only the first 8190 entries are generated here; the rest of tempCode stays
            // uninitialized until the copy below.
            CodeGen.GenerateCode(B2aCodeGeneratorPolynomial, B2aCodeTapStage, tempCode.Slice(0, GeneratorCodeLength));
            // The first register yields only 8190 chips, so the last 2040 (10230 - 8190) are
            // filled by repeating its first 2040 chips; this copy must run after GenerateCode
            // fills the first 8190 entries, or uninitialized bytes would reach the combined codes.
            tempCode.Slice(0, 2040).CopyTo(tempCode.Slice(GeneratorCodeLength, CodeLength - GeneratorCodeLength));

            // Allocate the satellite codes
            for (int x = 0; x < SatCount; x++)
            {
                // Uninitialized arrays are used because every one of the 10230 entries is written
                // in the combining loop below.
                B2aSatPrimaryCodes[x] = GC.AllocateUninitializedArray<sbyte>(CodeLength);
                // The negated array is separate storage for each satellite, so changing one array
                // never changes the other.
                B2aSatPrimaryNegCodes[x] = GC.AllocateUninitializedArray<sbyte>(CodeLength);
            }

            // Perform the remaining steps for each satellite
            Span<byte> satCodeGen = GC.AllocateUninitializedArray<byte>(CodeLength);
            // Satellite x uses the second-register row at index x, so the order of
            // B2aSecondGeneratorPolynomial rows fixes which code each satellite ID receives.
            for (int x = 0; x < SatCount; x++)
            {
                // tgtCode indexes both the first-register chips and the target arrays, and resets
                // to zero for each satellite.
                sbyte[] targetCode = B2aSatPrimaryCodes[x];
                sbyte[] targetNegCode = B2aSatPrimaryNegCodes[x];
                // tgtCode advances once per second-register chip, so it never exceeds CodeLength -
                // 1 while satCodeGen has CodeLength entries.
                int tgtCode = 0;

                // Perform code generation
                uint[] secondGeneratorPolynomial = B2aSecondGeneratorPolynomial[x];
                // The second register is run over the full 10230 chips for each satellite, unlike
                // the first, so satCodeGen sets the loop length below; it is reused across
                // satellites and fully overwritten each pass.
                CodeGen.GenerateCode(secondGeneratorPolynomial, B2aCodeSecondTapStage, satCodeGen);

                // Combine the codes and apply bpSK
                foreach (byte secondCode in satCodeGen)
                {
                    // Each chip is the XOR of the two register outputs at the same index, so both
                    // sequences must stay aligned chip for chip; the 0/1 result then maps to ±1
                    // below.
                    int combinedCode = tempCode[tgtCode] ^ secondCode;
                    // Shifting left and subtracting one maps 0 to -1 and 1 to +1, for example 1
                    // becomes 2 and then 1, and 0 becomes 0 and then -1; the order of these two
                    // steps matters.
                    combinedCode <<= 1;
                    combinedCode -= 1;
                    targetCode[tgtCode] = (sbyte)combinedCode;
                    // The negated code is stored alongside rather than computed per use, so
                    // callers can pick either sign without touching the chips; -(+1) and -(-1)
                    // always fit in an sbyte.
                    targetNegCode[tgtCode] = (sbyte)-combinedCode;
                    tgtCode++;
                }
            }
        }

        /// <summary>
        /// Gets the secondary code
        /// </summary>
        public static byte[] SecondaryCode { get; } = [0, 0, 0, 1, 0];

        /// <summary>
        /// Gets the negated secondary code
        /// </summary>
        public static byte[] NegatedSecondaryCode { get; } = [1, 1, 1, 0, 1];

        /// <summary>
        /// Gets the code for the specified satellite
        /// </summary>
        /// <param name="satId">The ID of the specified satellite</param>
        /// <returns>The satellite code for the specified satellite</returns>
        public static sbyte[] GetCode(int satId) => B2aSatPrimaryCodes[satId - 1];

        /// <summary>
        /// Gets the negated code for the specified satellite
        /// </summary>
        /// <param name="satId">The ID of the specified satellite</param>
        /// <returns>The negated satellite code for the specified satellite</returns>
        public static sbyte[] GetNegatedCode(int satId) => B2aSatPrimaryNegCodes[satId - 1];
    }
}
