/*
 * Stores a CodeLengthSymbol with first and last integer bounds, all fixed at construction because
 * no member writes the fields again; EntryTable.FindBySource finds a slot by comparing its Source.
 */
using System.Diagnostics;

internal sealed class ChannelSlot
{
    private CodeLengthSymbol source;
    private int first;
    private int last;

    internal ChannelSlot(CodeLengthSymbol source, int first, int last)
    {
        this.source = source;
        this.first = first;
        this.last = last;
    }

    internal CodeLengthSymbol Source
    {
        [DebuggerStepThrough] get => source;
    }

    internal int First
    {
        [DebuggerStepThrough] get => first;
    }

    internal int Last
    {
        [DebuggerStepThrough] get => last;
    }
}
