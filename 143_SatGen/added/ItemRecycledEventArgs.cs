using System;

/// <summary>
/// An item dropped from a <see cref="FixedSizeDictionary{TKey, TValue}"/>.
/// </summary>
internal sealed class ItemRecycledEventArgs<TKey, TValue> : EventArgs
{
    internal ItemRecycledEventArgs(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }

    public TKey Key { get; }

    public TValue Value { get; }
}
