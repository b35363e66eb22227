/*
 * Carves consecutive regions out of one byte buffer: each region starts where the current window
 * ends, and the window it replaces is remembered as the previous region. StartRegion is the core
 * step behind Reserve, ReserveLength, AppendCopy and CarryOverPrevious, while AdvanceSlice walks
 * sub-spans inside the current window. Reset restores the constructed state so that the next
 * region starts at offset zero.
 */
using System;
using System.Diagnostics;

internal sealed class SlidingBuffer
{
    private readonly Memory<byte> memory;
    private readonly int defaultLength;
    
    private int currentLength;
    private int previousLength;
    private readonly int defaultOffsetWindowLength;
    
    private byte[] previousFallback;
    
    private int offsetWindowLength;
    
    private int previousStart;
    private int currentStart;
    
    private int sliceStart;
    private int sliceLength;

    internal SlidingBuffer(in int size, in int length, in int offsetLength = 0)
    {
        memory = new byte[size];
        defaultLength = length;
        currentLength = length;
        previousLength = length;
        defaultOffsetWindowLength = offsetLength != 0 ? offsetLength : length;
        offsetWindowLength = defaultOffsetWindowLength;
        // Starting one length before zero makes the first StartRegion place the window at offset
        // 0, for example -1024 + 1024 = 0. An offsetLength of 0 sizes the offset window to the
        // full length.
        previousStart = -length;
        currentStart = -length;
    }

    internal SlidingBuffer(in Memory<byte> buffer, in int length, in int offsetLength = 0)
    {
        memory = buffer;
        defaultLength = length;
        currentLength = length;
        previousLength = length;
        defaultOffsetWindowLength = offsetLength != 0 ? offsetLength : length;
        offsetWindowLength = defaultOffsetWindowLength;
        previousStart = -length;
        currentStart = -length;
    }

    internal Span<byte> Slice
    {
        [DebuggerStepThrough] get => Window.Slice(sliceStart, sliceLength);
    }

    internal Span<byte> Window
    {
        [DebuggerStepThrough] get => Memory.Span.Slice(currentStart, currentLength);
    }

    internal Span<byte> OffsetWindow
    {
        [DebuggerStepThrough] get => Memory.Span.Slice(currentStart, offsetWindowLength);
    }

    internal Span<byte> PreviousRegion
    {
        [DebuggerStepThrough] get
        {
            // Below the threshold from IntConstants.ewj(2), the region comes from a fallback array
            // that is allocated on the first read with the length current at that time and then
            // reused.
            return previousStart >= IntConstants.ewj(2) ? Memory.Span.Slice(previousStart, previousLength) : previousFallback ??= new byte[previousLength];
        }
    }

    internal Span<byte> ExtendedPreviousRegion
    {
        [DebuggerStepThrough] get
        {
            // Shares the fallback array with PreviousRegion, so whichever property is read first
            // fixes its size.
            return previousStart >= IntConstants.ewj(2) ? Memory.Span.Slice(previousStart, previousLength + currentLength) : previousFallback ??= new byte[previousLength + currentLength];
        }
    }

    internal Memory<byte> Memory
    {
        [DebuggerStepThrough] get => memory;
    }

    internal Span<byte> AdvanceSlice(scoped in int length)
    {
        // Each call moves past the slice returned last, so successive calls yield adjacent
        // sub-spans of Window; a slice that runs past Window's end throws.
        sliceStart += sliceLength;
        sliceLength = length;
        return Slice;
    }

    internal Span<byte> Reserve()
    {
        return StartRegion(in defaultOffsetWindowLength, in defaultLength);
    }

    internal Span<byte> ReserveLength(in int offsetLength)
    {
        return StartRegion(in offsetLength, in defaultLength);
    }

    internal Span<byte> StartRegion(in int offsetLength, in int length)
    {
        // The previous start and length must be captured before currentStart advances by the old
        // currentLength. For example, a window at 0 with length 512, followed by a region of
        // length 256, gives previous 0..512 and current 512..768.
        previousStart = currentStart;
        currentStart += currentLength;
        previousLength = currentLength;
        currentLength = length;
        offsetWindowLength = offsetLength;
        sliceStart = IntConstants.ewj(2);
        sliceLength = IntConstants.ewj(2);
        return Window;
    }

    internal Span<byte> AppendCopy(in ReadOnlySpan<byte> data)
    {
        var region = StartRegion(data.Length, data.Length);
        data.CopyTo(region);
        return region;
    }

    internal void Flush()
    {
    }

    internal Span<byte> CarryOverPrevious()
    {
        // Keeps the current window and offset lengths for the new region, then copies the region
        // just left, as PreviousRegion exposes it, into the new one.
        var region = StartRegion(in offsetWindowLength, in currentLength);
        PreviousRegion.CopyTo(region);
        return region;
    }

    internal void Reset()
    {
        previousLength = defaultLength;
        currentLength = defaultLength;
        offsetWindowLength = defaultOffsetWindowLength;
        previousStart = -defaultLength;
        currentStart = -defaultLength;
        sliceStart = IntConstants.ewj(2);
        sliceLength = IntConstants.ewj(2);
    }
}
