/// <summary>
/// One satellite's part of a channel's signal: its code phase and carrier phase over the block, each as
/// pinned cubic segments (taken from PinnedBufferCache.TakePinnedArray and returned when the block is done).
/// </summary>
internal readonly unsafe struct SatelliteEntry
{
    internal SatelliteEntry(CubicSegment* codePointer, CubicSegment* phasePointer)
    {
        CodePointer = codePointer;
        PhasePointer = phasePointer;
    }

    internal CubicSegment* CodePointer { get; }

    internal CubicSegment* PhasePointer { get; }
}
