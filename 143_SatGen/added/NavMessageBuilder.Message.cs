using System;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

/// <summary>
/// The GLONASS navigation message's timing and fixed fields (GLONASS ICD): a string lasts 2 s (1.7 s of data
/// bits and a 0.3 s time mark), a frame 30 s; a data bit of 20 ms is sent as two 10 ms symbols.
/// </summary>
internal sealed partial class NavMessageBuilder
{
    /// <summary>Angles are broadcast in semicircles.</summary>
    private static readonly double AngleScale = 1.0 / Math.PI;

    /// <summary>The length of one message symbol.</summary>
    private static readonly GnssTimeSpan BitLength = GnssTimeSpan.FromMilliSeconds(10);

    /// <summary>The length of one string.</summary>
    private static readonly GnssTimeSpan Rate = GnssTimeSpan.FromSeconds(2);

    /// <summary>The length of one frame (15 strings).</summary>
    private static readonly GnssTimeSpan FrameDuration = GnssTimeSpan.FromSeconds(30);

    /// <summary>The time mark that ends each string: the shortened pseudo-random sequence of 30 symbols.</summary>
    private static readonly byte[] TimeMark = { 1, 1, 1, 1, 1, 0, 0, 0, 1, 1, 0, 1, 1, 1, 0, 1, 0, 1, 0, 0, 0, 0, 1, 0, 0, 1, 0, 1, 1, 0 };

    /// <summary>
    /// The P1 word (the interval between adjacent ephemeris times): 00 none, 01 30 min, 10 45 min, 11 60 min.
    /// Values chosen from the ICD's P1 codes; the builder picks one by the interval (GetHeaderIndex).
    /// </summary>
    private static readonly byte[] EightBits = { 0, 0 };
    private static readonly byte[] FiveBits = { 0, 1 };
    private static readonly byte[] FiveBitsNeg = { 1, 0 };
    private static readonly byte[] FiveBitsNeg30 = { 1, 1 };

    /// <summary>Symbols per data bit.</summary>
    private static class Bits
    {
        internal const int PerSymbol = 2;
    }

    /// <summary>Builds the message symbols for the range (GetPayloadMemory).</summary>
    internal ReadOnlyMemory<byte> BuildNavigationMessage() => GetPayloadMemory();
}
