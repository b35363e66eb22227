using System;
using Melmevo.Utilities;

namespace Melmevo.Gnss.BDS
{
    /// <summary>
    /// Fills code buffers from a linear feedback shift register.
    /// </summary>
    public static class CodeGen
    {
        /// <summary>
        /// Writes one chip per element of <paramref name="code"/>, starting the register from
        /// <paramref name="initialState"/> and feeding back the stages given by <paramref name="taps"/>.
        /// </summary>
        public static void GenerateCode(uint[] initialState, int[] taps, Span<byte> code)
        {
            int i = 0;
            foreach (byte chip in initialState.LFSR(taps, code.Length))
            {
                code[i++] = chip;
            }
        }
    }
}
