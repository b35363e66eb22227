namespace Melmevo.Gnss.GLO;

/// <summary>
/// The GLONASS L1OF/L2OF standard-accuracy ranging code, the same for every satellite (FDMA): the 511-chip
/// maximal-length sequence of the nine-stage shift register with polynomial 1 + x^5 + x^9, started with all
/// ones and read at the seventh stage (GLONASS ICD). Chips are signed (bit 1 gives +1, bit 0 gives -1), as for
/// the other codes.
/// </summary>
public static class CodeL1OF
{
    private const int Length = 511;

    private static readonly sbyte[] code = new sbyte[Length];
    private static readonly sbyte[] negatedCode = new sbyte[Length];

    static CodeL1OF()
    {
        // register[0] is stage 1, register[8] stage 9.
        int[] register = { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        for (int chip = 0; chip < Length; chip++)
        {
            int bit = register[6];
            code[chip] = (sbyte)((bit << 1) - 1);
            negatedCode[chip] = (sbyte)-code[chip];

            int feedback = register[4] ^ register[8];
            for (int stage = 8; stage > 0; stage--)
            {
                register[stage] = register[stage - 1];
            }

            register[0] = feedback;
        }
    }

    /// <summary>Gets the signed (±1) code.</summary>
    public static sbyte[] Code => code;

    /// <summary>Gets the negated signed code, for data bits of the other polarity.</summary>
    public static sbyte[] NegatedCode => negatedCode;
}
