using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;

/// <summary>
/// Values kept for ranges of indexes of one code (CodeLengthSymbol). FillMissingValues drops the ranges that
/// end before the index that the recycle function gives for the current time.
/// </summary>
internal sealed class TimeIndexedCache
{
    private readonly CodeLengthSymbol symbol;
    private readonly Func<GnssTime, int> recycle;
    private readonly Dictionary<(int Start, int End), int> values = new Dictionary<(int Start, int End), int>();
    private readonly object gate = new object();

    internal TimeIndexedCache(CodeLengthSymbol symbol, Func<GnssTime, int> recycle)
    {
        this.symbol = symbol;
        this.recycle = recycle;
    }

    public void Store(int start, int end, int value)
    {
        lock (gate)
        {
            values[(start, end)] = value;
        }
    }

    public int? Fetch(int start, int end)
    {
        lock (gate)
        {
            return values.TryGetValue((start, end), out var value) ? value : null;
        }
    }

    public void FillMissingValues(GnssTime current)
    {
        int first = recycle(current);
        lock (gate)
        {
            foreach (var key in values.Keys.Where(k => k.End < first).ToList())
            {
                values.Remove(key);
            }
        }
    }
}
