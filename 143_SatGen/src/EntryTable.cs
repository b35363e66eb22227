/*
 * Keeps an array of ChannelEntry values and answers which ChannelSlot applies for an orbit type
 * and index, or for a given source. The constructor taking entries sorts them by ascending
 * Range.Width. FindAssignment returns the first match in array order, so among matching entries
 * the one with the smallest width wins.
 */
using System.Linq;
using Melmevo.Utilities;

internal sealed class EntryTable
{
    private readonly ChannelEntry[] entries;

    internal EntryTable()
    {
        entries = [];
    }

    internal EntryTable(ChannelSlot slot)
    {
        entries = [new ChannelEntry(slot)];
    }

    internal EntryTable(ChannelSlot[] slots)
    {
        entries = slots
            .Select(slot => new ChannelEntry(slot))
            .ToArray(slots.Length);
    }

    /// <summary>
    /// OrderBy is a stable sort, so entries of equal width keep their input order.
    /// </summary>
    internal EntryTable(ChannelEntry[] limits)
    {
        entries = limits.OrderBy(limit => limit.Range.Width)
            .ToArray(limits.Length);
    }

    internal ChannelSlot[] Assignments
    {
        get => entries.Select(limit => limit.Assignment).ToArray(entries.Length);
    }

    internal ChannelSlot FindAssignment(OrbitType orbitType, in int index)
    {
        foreach (var limit in entries)
        {
            if (limit.SatelliteId != null && limit.SatelliteId != orbitType)
            {
                continue;
            }

            if (limit.Range.Contains(index))
            {
                return limit.Assignment;
            }
        }

        // Null when no entry matches, which includes every lookup on an empty table.
        return null;
    }

    internal ChannelSlot FindBySource(CodeLengthSymbol source)
    {
        foreach (var limit in entries)
        {
            if (limit.Assignment.Source == source)
            {
                return limit.Assignment;
            }
        }

        return null;
    }
}
