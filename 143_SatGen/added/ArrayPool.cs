using System;

/// <summary>
/// A pool of arrays by length (see <see cref="BufferPool{T}"/>).
/// </summary>
internal class ArrayPool<T> : BufferPool<T[]>
{
    internal ArrayPool(int initialSize, int maxPoolSize)
        : this(static length => new T[length], static array => array.Length, initialSize, maxPoolSize)
    {
    }

    private protected ArrayPool(Func<int, T[]> factory, Func<T[], int> sizeOf, int initialSize, int maxPoolSize)
        : base(factory, sizeOf, initialSize, maxPoolSize)
    {
    }
}
