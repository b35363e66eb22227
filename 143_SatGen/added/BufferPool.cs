using System;
using System.Collections.Generic;

/// <summary>
/// Keeps buffers for reuse. Take returns a recycled buffer of the asked size when one is kept, else a new one
/// from the factory; Recycle keeps a buffer, up to maxPoolSize for each size, and drops the rest.
/// </summary>
internal class BufferPool<T>
{
    private readonly Func<int, T> factory;
    private readonly Func<T, int> sizeOf;
    private readonly int maxPoolSize;
    private readonly Dictionary<int, Stack<T>> available = new Dictionary<int, Stack<T>>();
    private readonly object gate = new object();

    internal BufferPool(Func<int, T> factory, Func<T, int> sizeOf, int initialSize, int maxPoolSize)
    {
        this.factory = factory;
        this.sizeOf = sizeOf;
        this.maxPoolSize = maxPoolSize;
        if (initialSize > 0)
        {
            Recycle(factory(initialSize));
        }
    }

    public T Take(int size)
    {
        lock (gate)
        {
            if (available.TryGetValue(size, out var stack) && stack.Count > 0)
            {
                return stack.Pop();
            }
        }

        return factory(size);
    }

    public void Recycle(T buffer)
    {
        if (buffer is null)
        {
            return;
        }

        int size = sizeOf(buffer);
        lock (gate)
        {
            if (!available.TryGetValue(size, out var stack))
            {
                available[size] = stack = new Stack<T>();
            }

            if (stack.Count < maxPoolSize)
            {
                stack.Push(buffer);
            }
            else
            {
                (buffer as IDisposable)?.Dispose();
            }
        }
    }

    /// <summary>Drops every kept buffer; disposes them first when asked (and they are disposable).</summary>
    public void Clear(bool dispose)
    {
        lock (gate)
        {
            if (dispose)
            {
                foreach (var stack in available.Values)
                {
                    foreach (var buffer in stack)
                    {
                        (buffer as IDisposable)?.Dispose();
                    }
                }
            }

            available.Clear();
        }
    }
}
