/*
 * Wraps an array or a List<T> as a read-only list that satisfies the non-generic IList,
 * IReadOnlyList<T> and IList<T>. All members are implemented explicitly, so callers reach them
 * only through one of those interfaces. Reads, enumeration, searching and copying forward to the
 * wrapped collection, while every mutating member throws NotSupportedException. The view holds a
 * reference rather than a copy, so changes the owner makes to the underlying collection show
 * through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

sealed class ReadOnlyArrayView<T> : IList, IReadOnlyList<T>, IList<T>
{
    /// <summary>
    /// A null argument is not checked here, so members fail when they first dereference it.
    /// </summary>
    readonly T[] items;

    public ReadOnlyArrayView(T[] items) => this.items = items;

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

    int ICollection.Count => items.Length;

    bool ICollection.IsSynchronized => false;

    /// <summary>
    /// The view itself serves as the sync root, not the wrapped array.
    /// </summary>
    object ICollection.SyncRoot => this;

    /// <summary>
    /// Copying follows the array's own rules for destination type, start index and available room.
    /// </summary>
    void ICollection.CopyTo(Array array, int index) => (items as System.Collections.ICollection).CopyTo(array, index);

    object? IList.this[int index]
    {
        get => items[index];

        // Index reads throw for out-of-range indexes just as the array does.
        set => throw new NotSupportedException();
    }

    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object? value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    /// <summary>
    /// Searches go through the array's own interface implementations, so they use its element
    /// equality.
    /// </summary>
    bool IList.Contains(object? value) => (items as System.Collections.IList).Contains(value);

    int IList.IndexOf(object? value) => (items as System.Collections.IList).IndexOf(value);

    void IList.Insert(int index, object? value) => throw new NotSupportedException();

    void IList.Remove(object? value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    int IReadOnlyCollection<T>.Count => items.Length;

    T IReadOnlyList<T>.this[int index] => items[index];

    int ICollection<T>.Count => items.Length;

    bool ICollection<T>.IsReadOnly => true;

    /// <summary>
    /// Every mutating member throws NotSupportedException, whichever interface it is reached
    /// through.
    /// </summary>
    void ICollection<T>.Add(T item) => throw new NotSupportedException();

    void ICollection<T>.Clear() => throw new NotSupportedException();

    bool ICollection<T>.Contains(T item) => ((ICollection<T>)items).Contains(item);

    void ICollection<T>.CopyTo(T[] array, int index) => ((ICollection<T>)items).CopyTo(array, index);

    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    T IList<T>.this[int index]
    {
        get => items[index];

        set => throw new NotSupportedException();
    }

    int IList<T>.IndexOf(T item) => ((IList<T>)items).IndexOf(item);

    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}

/// <summary>
/// This is the same view over a List&lt;T&gt;. Count is read from the list on each call, so it
/// follows additions and removals made by the list's owner.
/// </summary>
sealed class ReadOnlyListView<T> : IList, IReadOnlyList<T>, IList<T>
{
    readonly List<T> items;

    public ReadOnlyListView(List<T> items) => this.items = items;

    /// <summary>
    /// Enumerating while the owner modifies the list throws InvalidOperationException from the
    /// list's enumerator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

    int ICollection.Count => items.Count;

    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    void ICollection.CopyTo(Array array, int index) => (items as System.Collections.ICollection).CopyTo(array, index);

    object? IList.this[int index]
    {
        get => items[index];

        set => throw new NotSupportedException();
    }

    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object? value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    bool IList.Contains(object? value) => (items as System.Collections.IList).Contains(value);

    int IList.IndexOf(object? value) => (items as System.Collections.IList).IndexOf(value);

    void IList.Insert(int index, object? value) => throw new NotSupportedException();

    void IList.Remove(object? value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    int IReadOnlyCollection<T>.Count => items.Count;

    T IReadOnlyList<T>.this[int index] => items[index];

    int ICollection<T>.Count => items.Count;

    bool ICollection<T>.IsReadOnly => true;

    void ICollection<T>.Add(T item) => throw new NotSupportedException();

    void ICollection<T>.Clear() => throw new NotSupportedException();

    /// <summary>
    /// Contains, IndexOf and CopyTo call the list's own methods, which use the default equality for
    /// T.
    /// </summary>
    bool ICollection<T>.Contains(T item) => items.Contains(item);

    void ICollection<T>.CopyTo(T[] array, int index) => items.CopyTo(array, index);

    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    T IList<T>.this[int index]
    {
        get => items[index];

        set => throw new NotSupportedException();
    }

    int IList<T>.IndexOf(T item) => items.IndexOf(item);

    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}
