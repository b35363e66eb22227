/*
 * Holds an immutable pairing of a ChannelSlot, an optional orbit type and an integer index range,
 * which EntryTable searches to pick a slot. The constructors chain so that the slot and default
 * range are set first, then the orbit type, then any explicit range.
 */
using System.Diagnostics;
using Melmevo.DataTypes;

internal readonly struct ChannelEntry
{
    private readonly ChannelSlot assignment;
    private readonly OrbitType? satelliteId;

    private readonly Range<int> range;

    internal ChannelEntry(ChannelSlot slot)
    {
        assignment = slot;
        // Null makes the entry match every orbit type in EntryTable.FindAssignment.
        satelliteId = null;
        range = new Range<int>(IntConstants.ewj(1), IntConstants.ewj(74));
    }

    internal ChannelEntry(OrbitType orbitType, ChannelSlot slot, in Range<int> entryRange) : this(orbitType, slot)
    {
        range = entryRange;
    }

    internal ChannelEntry(OrbitType orbitType, ChannelSlot slot) : this(slot)
    {
        satelliteId = orbitType;
    }

    internal ChannelSlot Assignment
    {
        [DebuggerStepThrough] get => assignment;
    }

    internal OrbitType? SatelliteId
    {
        [DebuggerStepThrough] get => satelliteId;
    }

    internal Range<int> Range
    {
        [DebuggerStepThrough] get => range;
    }
}
