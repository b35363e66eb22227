/// <summary>
/// One satellite's code chips (+1/-1) for a range of time, and the chip at which the range asked for starts.
/// </summary>
internal readonly struct SignedByteChunk
{
    internal SignedByteChunk(sbyte[] chips, int offset)
    {
        Chips = chips;
        Offset = offset;
    }

    internal sbyte[] Chips { get; }

    internal int Offset { get; }
}
