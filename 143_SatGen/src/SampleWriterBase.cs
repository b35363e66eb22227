using System;

internal abstract class SampleWriterBase
{
    private protected readonly nint bufferPointer;

    internal Action<double, double> SampleSink = static (sx, sy) => { };

    /// <summary>
    /// Keeps the address of the buffer's first element as a native integer for later sample writes.
    /// </summary>
    private protected unsafe SampleWriterBase(in Memory<byte> buffer)
    {
        fixed (byte* bytePointer = &buffer.Span.GetPinnableReference())
        {
            bufferPointer = (nint)bytePointer;
        }
    }
}
