using System;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

/// <summary>
/// Spreads a navigation message with a satellite's ranging code (BPSK): the chips of one code period are
/// the code, or the negated code where the message symbol that covers that period is 1. The message covers
/// the same range as the chips, so each symbol spans an equal share of the code periods; without a message
/// the code is repeated unmodulated.
/// </summary>
internal sealed class CodeSignal
{
    private readonly Signal signal;
    private readonly ReadOnlyMemory<byte>? navigationData;
    private readonly sbyte[] code;
    private readonly sbyte[] negatedCode;
    private readonly double seconds;

    internal CodeSignal(PinnedBufferCache cache, Signal signal, in ReadOnlyMemory<byte>? navigationData, in int satelliteIndex, sbyte[] code, sbyte[] negatedCode, in double seconds, in GnssTime start)
    {
        this.signal = signal;
        this.navigationData = navigationData;
        this.code = code;
        this.negatedCode = negatedCode;
        this.seconds = seconds;
    }

    /// <summary>The chips (+1/-1) of the whole range.</summary>
    internal sbyte[] Generate()
    {
        int periods = (int)Math.Round(seconds * signal.ChipRate / code.Length);
        var chips = new sbyte[periods * code.Length];
        ReadOnlySpan<byte> symbols = navigationData.HasValue ? navigationData.Value.Span : ReadOnlySpan<byte>.Empty;
        for (int period = 0; period < periods; period++)
        {
            int symbol = (int)((long)period * symbols.Length / periods);
            sbyte[] source = symbols.Length > 0 && symbols[symbol] != 0 ? negatedCode : code;
            Array.Copy(source, 0, chips, period * code.Length, code.Length);
        }

        return chips;
    }
}
