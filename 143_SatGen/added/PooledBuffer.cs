using System;
using System.Runtime.CompilerServices;
using MemoryHandle = System.Buffers.MemoryHandle;

/// <summary>
/// Allocation of a pooled buffer: room for the elements, pinned for the buffer's life and starting on an
/// AlignmentBytes boundary, so the kernels can read it through Origin.
/// </summary>
internal readonly partial struct PooledBuffer<T>
{
    private readonly MemoryHandle pin;

    public unsafe PooledBuffer(in int elementCount)
    {
        int byteCount = elementCount * Unsafe.SizeOf<T>();
        var array = new byte[byteCount + AlignmentBytes];
        pin = array.AsMemory().Pin();
        ulong address = (ulong)pin.Pointer;
        int offset = (int)((AlignmentBytes - (address & AlignmentMask)) & AlignmentMask);
        Data = array.AsMemory(offset, byteCount);
        Origin = (nuint)(address + (ulong)offset);
    }
}
