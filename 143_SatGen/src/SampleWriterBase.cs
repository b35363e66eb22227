/*
 * Pins a byte buffer so that subclasses can write samples through its raw address, and exposes a
 * replaceable SampleSink callback that does nothing by default.
 */
using System;
using System.Buffers;

internal abstract class SampleWriterBase
{
    private protected readonly nint bufferPointer;

    private readonly MemoryHandle bufferHandle;

    internal Action<double, double> SampleSink = static (sx, sy) => { };

    private protected unsafe SampleWriterBase(in Memory<byte> buffer)
    {
        bufferHandle = buffer.Pin();
        fixed (byte* bytePointer = &buffer.Span.GetPinnableReference())
        {
            bufferPointer = (nint)bytePointer;
        }
    }
}
