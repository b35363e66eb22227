using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Melmevo.Gnss.Galileo
{
    /// <summary>
    /// Contains the code modulation for E5a/E5b Alt BOC.
    /// </summary>
    public static class CodeE5AltBOC
    {
        /// <summary>
        /// Represents a pair of sub-carrier modulation chip values for the ALTBOC.
        /// </summary>
        readonly struct t
        {
            readonly public sbyte u;
            readonly public sbyte v;
            public t(sbyte a, sbyte b)
            {
                u = a;
                v = b;
            }
        }
        const sbyte s1 = 99;
        const sbyte s2 = 70;
        const int l = 8;
        const int l2 = 4;
        const int l3 = 12;
        const int l4 = 24;
        const int n4 = 4;
        const int n16 = 16;
        const int n256 = n16 * n16;

        /// <summary>
        /// Indexed as [code][16 chip combinations][12 sub-carrier chips per primary chip]; these
        /// arrays are built once in the static constructor.
        /// </summary>
        static readonly sbyte[][][] modulationCodesI;
        static readonly sbyte[][][] modulationCodesQ;
        /// <summary>
        /// Eight I/Q points, 45 degrees apart in order, with amplitude 99 on the axes and (70, 70)
        /// on the diagonals, since 70 is about 99 divided by the square root of 2.
        /// </summary>
        static readonly t[] IQModulationSources;
        /// <summary>
        /// One row per 4-bit chip combination; each entry is a zero-based index into
        /// IQModulationSources for one of 8 sub-carrier steps.
        /// </summary>
        static readonly int[][] sc;
        static CodeE5AltBOC()
        {
            // https://www.gsc-europa.eu/system/files/galileo_documents/Galileo-OS-SIS-ICD.pdf
            // Section 3.2.pp.42-44

            // NOTE that the sub-carrier index values in the ICD are one-based whereas the arrays and collections in this class are zero-based.
            // As such, the sub-carrier index values used here are one less than those given in the ICD.

            modulationCodesI = new sbyte[CodeE5aI.PrimaryCodes.Length][][];
            modulationCodesQ = new sbyte[CodeE5aI.PrimaryCodes.Length][][];

            IQModulationSources = new[] {
                new t(s1, 0),
                new t(s2, s2),
                new t(0, s1),
                new t(-s2, s2),
                new t(-s1, 0),
                new t(-s2, -s2),
                new t(0, -s1),
                new t(s2, -s2)
            };

            sc = new[] {
                new [] { 5, 5, 1, 1, 1, 1, 5, 5 },
                new [] { 4, 4, 4, 0, 0, 0, 0, 4 },
                new [] { 4, 0, 0, 0, 0, 4, 4, 4 },
                new [] { 3, 3, 7, 7, 7, 7, 3, 3 },
                new [] { 6, 2, 2, 2, 2, 6, 6, 6 },
                new [] { 3, 3, 3, 3, 7, 7, 7, 7 },
                new [] { 1, 1, 1, 1, 5, 5, 5, 5 },
                new [] { 2, 2, 2, 6, 6, 6, 6, 2 },
                new [] { 6, 6, 6, 2, 2, 2, 2, 6 },
                new [] { 5, 5, 5, 5, 1, 1, 1, 1 },
                new [] { 7, 7, 7, 7, 3, 3, 3, 3 },
                new [] { 2, 6, 6, 6, 6, 2, 2, 2 },
                new [] { 7, 7, 3, 3, 3, 3, 7, 7 },
                new [] { 0, 4, 4, 4, 4, 0, 0, 0 },
                new [] { 0, 0, 0, 4, 4, 4, 4, 0 },
                new [] { 1, 1, 5, 5, 5, 5, 1, 1 }
            };

            var ibaseCycle = new sbyte[n16][];
            var qbaseCycle = new sbyte[n16][];
            for (int i = 0; i < n16; i++)
            {
                var scx = sc[i];
                var ix = GC.AllocateUninitializedArray<sbyte>(l, false);
                var qx = GC.AllocateUninitializedArray<sbyte>(l, false);
                for (int j = 0; j < l; j++)
                {
                    int sci = scx[j];
                    var v = IQModulationSources[sci];
                    ix[j] = v.u;
                    qx[j] = v.v;
                }

                ibaseCycle[i] = ix;
                qbaseCycle[i] = qx;
            }

            // Indexed by an 8-bit value holding two successive 4-bit chip combinations, giving 256
            // sequences of 24 chips.
            var ispread = new sbyte[n256][];
            var qspread = new sbyte[n256][];
            for (int source = 0; source < n16; source++)
            {
                var isourc = ibaseCycle[source];
                var qsourc = qbaseCycle[source];
                for (int spread = 0; spread < n16; spread++)
                {
                    // The first chip combination fills the high nibble, so source 3 with spread 5
                    // gives 0x35, which is 53.
                    int bx = (source << 4) | spread;
                    var ispre = ibaseCycle[spread];
                    var qspre = qbaseCycle[spread];
                    var ix = GC.AllocateUninitializedArray<sbyte>(l4, false);
                    var qx = GC.AllocateUninitializedArray<sbyte>(l4, false);
                    // The 24 chips come from 8 first-half steps, then steps 0 to 3 of the first
                    // cycle, then steps 4 to 7 of the second cycle, then 8 second-half steps, so
                    // the switch between combinations falls in the middle.
                    int x = 0;
                    for (int i = 0; i < l; i++)
                    {
                        ix[x] = isourc[i];
                        qx[x] = qsourc[i];
                        x++;
                    }
                    for (int i = 0; i < l2; i++)
                    {
                        ix[x] = isourc[i];
                        qx[x] = qsourc[i];
                        x++;
                    }
                    for (int i = l2; i < l; i++)
                    {
                        ix[x] = ispre[i];
                        qx[x] = qspre[i];
                        x++;
                    }
                    for (int i = 0; i < l; i++)
                    {
                        ix[x] = ispre[i];
                        qx[x] = qspre[i];
                        x++;
                    }
                    ispread[bx] = ix;
                    qspread[bx] = qx;
                }
            }

            int n = CodeE5aI.PrimaryCodes.Length;
            // Length of one primary code, assumed equal for all four signals, since each is
            // indexed by the same j.
            int nchipsPerPrimaryCodeChip = CodeE5aI.PrimaryCodes[0].Length;
            for (int c = 0; c < n; c++)
            {
                var e5asr = new[] { CodeE5aI.PrimaryCodes[c], CodeE5aI.NegatedPrimaryCodes[c] };
                var e5bsr = new[] { CodeE5bI.PrimaryCodes[c], CodeE5bI.NegatedPrimaryCodes[c] };
                var e5asp = new[] { CodeE5aQ.PrimaryCodes[c], CodeE5aQ.NegatedPrimaryCodes[c] };
                var e5bsp = new[] { CodeE5bQ.PrimaryCodes[c], CodeE5bQ.NegatedPrimaryCodes[c] };
                var ibaseModulationCode = new sbyte[n16][];
                var qbaseModulationCode = new sbyte[n16][];

                for (int i = 0; i < n16; i++)
                {
                    // Bits of i, high to low, select the negated form of E5a I, E5b I, E5a Q and
                    // E5b Q, matching the order in GetModulationIndex.
                    int n8 = i >> 3;
                    int n4 = (i >> 2) & 1;
                    int n2 = (i >> 1) & 1;
                    int n1 = i & 1;
                    var ea1 = e5asr[n8];
                    var eb1 = e5bsr[n4];
                    var ea2 = e5asp[n2];
                    var eb2 = e5bsp[n1];
                    // Each pair of code chips yields 24 sub-carrier chips, so the total is 12 per
                    // code chip.
                    var im = GC.AllocateUninitializedArray<sbyte>(nchipsPerPrimaryCodeChip * l3, false);
                    var qm = GC.AllocateUninitializedArray<sbyte>(nchipsPerPrimaryCodeChip * l3, false);
                    int x = 0;
                    // Takes two code chips per pass, because j is also incremented inside the
                    // loop; an odd code length would read past the end of the code.
                    for (int j = 0; j < nchipsPerPrimaryCodeChip; j++)
                    {
                        // Code chips must be 0 or 1, otherwise bx falls outside 0 to 255 and the
                        // ispread lookup goes wrong or throws.
                        int bx = ea1[j];
                        bx <<= 1;
                        bx |= eb1[j];
                        bx <<= 1;
                        bx |= ea2[j];
                        bx <<= 1;
                        bx |= eb2[j];
                        bx <<= 1;
                        j++;
                        bx |= ea1[j];
                        bx <<= 1;
                        bx |= eb1[j];
                        bx <<= 1;
                        bx |= ea2[j];
                        bx <<= 1;
                        bx |= eb2[j];
                        var isp = ispread[bx];
                        var qsp = qspread[bx];
                        for (int k = 0; k < l4; k++)
                        {
                            im[x] = isp[k];
                            qm[x] = qsp[k];
                            x++;
                        }
                    }
                    ibaseModulationCode[i] = im;
                    qbaseModulationCode[i] = qm;
                }
                modulationCodesI[c] = ibaseModulationCode;
                modulationCodesQ[c] = qbaseModulationCode;
            }
        }

        /// <summary>
        /// The sub-carrier modulation chip sequences for the I components of E5a and E5b, for each of the ranging codes, for each of 16 combinations of primary code chips.
        /// </summary>
        /// <remarks>
        /// The outer array has one element for each ranging code.<br />
        /// The middle array has 16 elements, one for each combination of the primary code chips.<br />
        /// The inner array holds 12 chips per primary code chip.
        /// </remarks>
        public static sbyte[][][] ModulationCodesI
        {
            [DebuggerStepThrough]
            get => modulationCodesI;
        }

        /// <summary>
        /// The sub-carrier modulation chip sequences for the Q components of E5a and E5b, for each of the ranging codes, for each of 16 combinations of primary code chips.
        /// </summary>
        public static sbyte[][][] ModulationCodesQ
        {
            [DebuggerStepThrough]
            get => modulationCodesQ;
        }

        /// <summary>
        /// Calculates the modulation code index (between 0 and 15 inclusive) for the given bits from each code.<para />
        /// This method performs bit-shifts and bitwise ORs, so it is actually just a conversion from binary to decimal.<para />
        /// Note that each input bit should have a value of 0 or 1 only; other values are not supported and result in undefined behaviour.
        /// </summary>
        /// <param name="bitE5aI"></param>
        /// <param name="bitE5bI"></param>
        /// <param name="bitE5aQ"></param>
        /// <param name="bitE5bQ"></param>
        /// <returns>A value between 0 and 15 inclusive.</returns>
        [MethodImpl(MethodImplOptions.AggressiveOptimization | MethodImplOptions.AggressiveInlining)] //As this method just contains bit-level operations, requesting aggressive optimisation is to try and vectorise to simd instructions if possible. Also, there are several other cases where just a few individual instructions are generated, so it would be good to inline this method if possible.
        public static int GetModulationIndex(int bitE5aI, int bitE5bI, int bitE5aQ, int bitE5bQ)
            => (((((bitE5aI << 1) | bitE5bI) << 1) | bitE5aQ) << 1) | bitE5bQ;
    }
}
