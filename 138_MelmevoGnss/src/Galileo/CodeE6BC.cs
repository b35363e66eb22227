/*
 * Precomputes, once on first use of the class, four sign combinations of each satellite's E6B and
 * E6C primary codes. The result is exposed as a jagged array indexed by satellite, then by
 * combination, then by sample.
 */
using System;

namespace Melmevo.Gnss.Galileo
{
    public static class CodeE6BC
    {
        #region Static Constructor

        /// <summary>
        /// Builds the combined Galileo E6 codes for every satellite:
        /// (+/- E6B) +/- E6C, hence there are four possible combinations.
        /// </summary>
        static CodeE6BC()
        {
            // The satellite count comes from E6B only, so E6C must have at least as many entries.
            sbyte[][][] modulationCodes = new sbyte[CodeE6B.PrimarySignedCodes.Length][][];
            for (int i = 0; i < CodeE6B.PrimarySignedCodes.Length; i++)
            {
                // Both primary codes must hold at least this many samples, or the inner loop
                // throws.
                int cycleLength = 5115;
                sbyte[] valuesE6B = CodeE6B.PrimarySignedCodes[i];
                sbyte[] valuesE6C = CodeE6C.PrimarySignedCodes[i];

                // Uninitialized allocation is enough because the loop below writes every element.
                sbyte[] codePlusMinus = GC.AllocateUninitializedArray<sbyte>(cycleLength);
                sbyte[] codePlusPlus = GC.AllocateUninitializedArray<sbyte>(cycleLength);
                sbyte[] codeMinusMinus = GC.AllocateUninitializedArray<sbyte>(cycleLength);
                sbyte[] codeMinusPlus = GC.AllocateUninitializedArray<sbyte>(cycleLength);

                for (int j = 0; j < cycleLength; j++)
                {
                    int valueB = valuesE6B[j];
                    int valueC = valuesE6C[j];
                    // For example, B = 1 and C = -1 gives 2 here and 0 for plus-plus.
                    codePlusMinus[j] = (sbyte)(valueB - valueC);
                    codePlusPlus[j] = (sbyte)(valueB + valueC);
                    codeMinusMinus[j] = (sbyte)(-valueB - valueC);
                    codeMinusPlus[j] = (sbyte)(-valueB + valueC);
                }
                // This order fixes the combination index: 0 is B−C, 1 is B+C, 2 is −B−C and 3 is
                // −B+C.
                modulationCodes[i] = new sbyte[][]{codePlusMinus, codePlusPlus, codeMinusMinus, codeMinusPlus };
            }
            ModulationCodes = modulationCodes;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The getter returns the shared arrays themselves, so writes to their elements are seen by
        /// every caller.
        /// </summary>
        public static sbyte[][][] ModulationCodes { get; } 
        #endregion
    }
}
