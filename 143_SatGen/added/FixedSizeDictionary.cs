using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that holds at most a fixed number of items: adding one more drops the oldest, which is
/// handed to ItemRecycled so its buffers can be returned.
/// </summary>
internal sealed class FixedSizeDictionary<TKey, TValue>
{
    private readonly int capacity;
    private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
    private readonly Queue<TKey> order = new Queue<TKey>();
    private readonly object gate = new object();

    internal FixedSizeDictionary(int capacity)
    {
        this.capacity = Math.Max(1, capacity);
    }

    public event EventHandler<ItemRecycledEventArgs<TKey, TValue>> ItemRecycled;

    public void Add(TKey key, TValue value)
    {
        ItemRecycledEventArgs<TKey, TValue> recycled = null;
        lock (gate)
        {
            if (items.ContainsKey(key))
            {
                items[key] = value;
                return;
            }

            if (items.Count >= capacity)
            {
                TKey oldest = order.Dequeue();
                recycled = new ItemRecycledEventArgs<TKey, TValue>(oldest, items[oldest]);
                items.Remove(oldest);
            }

            items.Add(key, value);
            order.Enqueue(key);
        }

        if (recycled != null)
        {
            ItemRecycled?.Invoke(this, recycled);
        }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (gate)
        {
            return items.TryGetValue(key, out value);
        }
    }

    /// <summary>Drops every item, handing each to ItemRecycled.</summary>
    public void Clear()
    {
        List<KeyValuePair<TKey, TValue>> dropped;
        lock (gate)
        {
            dropped = new List<KeyValuePair<TKey, TValue>>(items);
            items.Clear();
            order.Clear();
        }

        foreach (var item in dropped)
        {
            ItemRecycled?.Invoke(this, new ItemRecycledEventArgs<TKey, TValue>(item.Key, item.Value));
        }
    }
}
