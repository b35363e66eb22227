/*
 * Hands out reusable buffers from length-keyed pools, keeps sbyte buffers pinned per log start,
 * and holds a set of bounded caches. PinnedBufferCache is the entry point: sbyte buffers come from
 * a lock-guarded pool, and TakePinned also records each buffer's pin handle under its log start
 * and address, so FindPinnedArray and FindPointer can map between them later. Pinned sbyte buffers
 * are unpinned and recycled only when ReleaseTime drops their log start, which Dispose also calls.
 * Word-stream arrays evicted from their cache flow back into the same sbyte pool through an event
 * handler. CubicSegment arrays live in a PinnedArrayPool, whose pointers stay valid until that
 * pool is disposed as the last step of Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Maths;

using MemoryHandle = System.Buffers.MemoryHandle;

internal readonly partial struct PooledBuffer<T> where T : struct
{
    /// <summary>
    /// Reinterprets the raw bytes as U, so the length is truncated: 100 bytes viewed as double
    /// gives 12 elements, and the last 4 bytes are not reachable.
    /// </summary>
    public Span<U> AsSpanOf<U>() where U : struct =>
        MemoryMarshal.Cast<byte, U>(Data.Span);

    public bool IsEmpty => Data.IsEmpty;

    /// <summary>
    /// Counted in T, not bytes, so a 64-byte buffer of double reports 8.
    /// </summary>
    public int ElementCount() => AsSpan().Length;

    public Span<T> AsSpan() =>
        MemoryMarshal.Cast<byte, T>(Data.Span);

    public Memory<byte> Data
    {
        get;
    }

    internal nuint Origin
    {
        get;
    }

    /// <summary>
    /// The default value has an empty Data and an Origin of zero, so IsEmpty is true for it.
    /// </summary>
    public static PooledBuffer<T> Empty => default;

    /// <summary>
    /// Equality looks only at Origin, so two buffers with the same Origin compare equal even if
    /// their Data differs.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is PooledBuffer<T> other)
        {
            return Origin == other.Origin;
        }
        return false;
    }

    public override int GetHashCode() =>
        (IntConstants.ewj(4) + Data.GetHashCode()) * IntConstants.ewj(5) + Origin.GetHashCode();

    /// <summary>
    /// Equal to AlignmentBytes minus one, so an address ANDed with it gives the offset within a
    /// 64-byte block; zero means the address is aligned.
    /// </summary>
    private const ulong AlignmentMask = 63;
    public const int AlignmentBytes = 64;
}

/// <summary>
/// A BufferPool of PooledBuffer values that measures each buffer by its element count in T, with at
/// most 10 pooled buffers unless the caller passes another limit.
/// </summary>
internal sealed class SegmentPool<T> : BufferPool<PooledBuffer<T>> where T : struct
{
    public SegmentPool(int initialSize = 0, int maxPoolSize = 10)
        : base(
            size => new PooledBuffer<T>(size),
            array => array.ElementCount(),
            initialSize,
            maxPoolSize)
    {
    }
}

internal sealed class PinnedBufferCache : IDisposable
{
    public PinnedBufferCache(in GnssTimeSpan maxDura, in int noOfSats)
    {
        // One slot more than the satellite count for each per-satellite cache.
        var capacity = noOfSats + 1;

        _cachedA15Today = new(
            capacity);

        _cachedE5aWithDataToday = new(
            capacity);

        _cachedE5aWithoutDataToday = new(
            capacity);

        // One window per started block of IntConstants.ewm(0) seconds, plus one. A ratio of 2.5
        // rounds up to 3 and gives 4 windows.
        var noOfWindows =
            FastMath.SafeCeilingToInt(
                maxDura.Seconds / IntConstants.ewm(0)) + 1;

        _cachedGpsCaIFWordStreams = new(noOfWindows);
        // Evicted word-stream arrays are handed back to the sbyte pool by RecycleGpsCaMemory, so
        // eviction does not strand pooled buffers.
        _cachedGpsCaIFWordStreams.ItemRecycled += RecycleGpsCaMemory;

        _gpsCaDataCache = new(
            capacity);

        _gpsCaDataIFBitsCache = new(
            capacity);

        _cachedPowerAndDopplerValues = new(
            noOfSats);
    }

    public FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, ReadOnlyMemory<byte>?[]> NullableRangeCache => _cachedA15Today;

    public FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> SbyteRangeCache => _gpsCaDataCache;

    public FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> SbyteRangeBackup => _gpsCaDataIFBitsCache;

    public FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, ReadOnlyMemory<byte>?[]> NullableRangeBackup => _cachedE5aWithDataToday;

    public FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> SbyteRangeBuffer => _cachedE5aWithoutDataToday;

    public SyncLock PinLock => _lockCachedGpsCaIFWordStreams;

    public FixedSizeDictionary<int, sbyte[][]> ItemIndexCache => _cachedGpsCaIFWordStreams;

    /// <summary>
    /// The setter rejects null by annotation. Dispose returns a non-null value to the sbyte pool.
    /// </summary>
    public sbyte[]? LastBuffer { get; [param: DisallowNull] set; }

    public SyncLock SignalLock => _powerAndDopplerResultsLock;

    public FixedSizeDictionary<GnssTime, ConcurrentDictionary<SignalType, decimal[]>> SignalTimeCache => _cachedPowerAndDopplerValues;

    /// <summary>
    /// A plain take under the lock. The buffer is neither pinned nor recorded, so FindPointer and
    /// FindPinnedArray will not see it.
    /// </summary>
    public sbyte[] TakeSbyteArray(in int length)
    {
        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            return _conversionBufferPool.Take(length);
        }
    }

    public unsafe sbyte[] GetPinnedSbyte(in GnssTime logStart, in int length) =>
        TakePinned(logStart, length, out _);

    /// <summary>
    /// Takes a pooled buffer, pins it, and files the buffer and its handle under logStart, keyed by
    /// the pinned address. The pointer stays valid until ReleaseTime for that log start disposes
    /// the handle.
    /// </summary>
    public unsafe sbyte[] TakePinned(in GnssTime logStart, in int length, out sbyte* pointer)
    {
        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            var buffer = _conversionBufferPool.Take(length);

            if (!_conversionBufferPointers.TryGetValue(logStart, out var ls))
            {
                // The first buffer for a new log start creates its address map.
                ls = [];
                _conversionBufferPointers[logStart] = ls;
            }

            var memoryHandle = buffer.AsMemory().Pin();

            ls[(nint)memoryHandle.Pointer] = (buffer, memoryHandle);

            pointer = (sbyte*)memoryHandle.Pointer;

            return buffer;
        }
    }

    /// <summary>
    /// Looks up the buffer behind a pointer by scanning first the bucket for logStart, then the
    /// bucket stored under GnssTime.MinValue. It returns an empty array when neither bucket holds
    /// that address.
    /// </summary>
    public unsafe sbyte[] FindPinnedArray(in GnssTime logStart, sbyte* pointer)
    {
        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            // Try the real log start
            if (_conversionBufferPointers.TryGetValue(logStart, out var ls))
            {
                foreach (var data in ls.Values.Where(x => (nint)x.Handle.Pointer == (nint)pointer))
                {
                    return data.Buffer;
                }
            }

            // Try the dummy log start
            if (_conversionBufferPointers.TryGetValue(GnssTime.MinValue, out ls))
            {
                foreach (var data in ls.Values.Where(x => (nint)x.Handle.Pointer == (nint)pointer))
                {
                    return data.Buffer;
                }
            }
        }

        return Array.Empty<sbyte>();
    }

    /// <summary>
    /// Reverse of FindPinnedArray: finds the pinned address of a buffer by reference, again
    /// checking logStart before the GnssTime.MinValue bucket.
    /// </summary>
    public unsafe sbyte* FindPointer(in GnssTime logStart, sbyte[] buffer)
    {
        nint dataPointer = 0;

        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            // Try the real log start
            if (_conversionBufferPointers.TryGetValue(logStart, out var ls))
            {
                // With no match, FirstOrDefault yields a default tuple whose handle pointer is
                // null, so dataPointer stays 0 and the fallback bucket is tried.
                var data = ls.Values.FirstOrDefault(x => x.Buffer == buffer);

                dataPointer = (nint)data.Handle.Pointer;
            }

            // Try the dummy log start
            if (dataPointer == 0 && _conversionBufferPointers.TryGetValue(GnssTime.MinValue, out ls))
            {
                var data = ls.Values.FirstOrDefault(x => x.Buffer == buffer);

                dataPointer = (nint)data.Handle.Pointer;
            }
        }

        // Null when the buffer is found in neither bucket.
        return (sbyte*)dataPointer;
    }

    /// <summary>
    /// Only returns the array to the pool. It does not remove any pin record, so buffers from
    /// TakePinned should go back through ReleaseTime instead.
    /// </summary>
    public void ReturnSbyteArray(sbyte[] buffer)
    {
        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            _conversionBufferPool.Recycle(buffer);
        }
    }

    /// <summary>
    /// Drops the whole bucket for one log start. Each handle is disposed, which unpins the buffer,
    /// before the buffer is recycled, so no pooled array stays pinned.
    /// </summary>
    public void ReleaseTime(in GnssTime logStart)
    {
        using (((BasicLock)_lockPowerToTrackingResults).Lock())
        {
            if (_conversionBufferPointers.Remove(logStart, out var ls))
            {
                foreach (var (buffer, handle) in ls.Values)
                {
                    handle.Dispose();
                    _conversionBufferPool.Recycle(buffer);
                }
            }
        }
    }

    /// <summary>
    /// Event handler for cache eviction. Null slots in the evicted array of arrays are skipped, and
    /// each remaining array is recycled through the locking ReturnSbyteArray.
    /// </summary>
    private void RecycleGpsCaMemory(object? _, ItemRecycledEventArgs<int, sbyte[][]> e)
    {
        foreach (var data in e.Value.Where(static x => x is not null)!)
        {
            ReturnSbyteArray(data);
        }
    }

    /// <summary>
    /// Unlike the sbyte methods, the byte, double, decimal and segment pools are called without
    /// taking a lock in this class.
    /// </summary>
    public byte[] TakeByteArray(in int length) =>
        _byteMemoryPool.Take(length);

    public void ReturnByteArray(byte[] memory) =>
        _byteMemoryPool.Recycle(memory);

    public double[] TakeDoubleArray(in int length) =>
        _doubleMemoryPool.Take(length);

    public void ReturnDoubleArray(double[] memory) =>
        _doubleMemoryPool.Recycle(memory);

    public decimal[] TakeDecimalArray(in int length) =>
        _decimalMemoryPool.Take(length);

    public void ReturnDecimalArray(decimal[] memory) =>
        _decimalMemoryPool.Recycle(memory);

    public PooledBuffer<double> TakeSegment(in int length) =>
        _gpsCaMemoryPool.Take(length);

    public void ReturnSegment(PooledBuffer<double> memory) =>
        _gpsCaMemoryPool.Recycle(memory);

    /// <summary>
    /// The pointer comes from a pinned array that PinnedArrayPool keeps pinned until it is
    /// disposed. Return it through ReturnPinnedArray or ReleasePinnedHandles so it can be reused.
    /// </summary>
    public unsafe CubicSegment[] TakePinnedArray(in int length, out CubicSegment* pointer)
    {
        var details =
            _pointerPool.TakeArray(length, out var pinLocation);
        pointer = (CubicSegment*)pinLocation;
        return details;
    }

    public unsafe void ReturnPinnedArray(CubicSegment* pointer)
    {
        var mem = (nint)pointer;
        _pointerPool.ReturnArray(mem);
    }

    public void ReleasePinnedHandles(IEnumerable<nint> pointers) =>
        _pointerPool.ReturnArrays(pointers);

    /// <summary>
    /// Only the first registration per symbol takes effect. A later call with another recycle
    /// function is ignored.
    /// </summary>
    public void RegisterTracker(CodeLengthSymbol symbol, Func<GnssTime, int> recycle)
    {
        if (!_trackers.TryGetValue(symbol, out _))
        {
            _trackers[symbol] = new TimeIndexedCache(symbol, recycle);
        }
    }

    /// <summary>
    /// Does nothing for a symbol that was never registered.
    /// </summary>
    public void UpdateTracker(CodeLengthSymbol symbol, in int start, in int end, in int value)
    {
        if (_trackers.TryGetValue(symbol, out var tracker))
        {
            tracker.Store(start, end, value);
        }
    }

    /// <summary>
    /// Returns null both for an unregistered symbol and whenever the tracker's own Fetch returns
    /// null.
    /// </summary>
    public int? QueryTracker(CodeLengthSymbol symbol, in int start, in int end) =>
        _trackers.TryGetValue(symbol, out var tracker) ?
        tracker.Fetch(start, end) :
        null;

    public void SetTrackerTime(CodeLengthSymbol symbol, in GnssTime current)
    {
        if (_trackers.TryGetValue(symbol, out var tracker))
        {
            tracker.FillMissingValues(current);
        }
    }

    public bool IsDisposed => AlreadyDisposed.AlreadyCalled;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The guard makes the teardown run at most once. A non-disposing call only marks the object as
    /// disposed.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (AlreadyDisposed.CheckAlreadyCalled())
        {
            return;
        }

        if (!disposing)
        {
            return;
        }

        foreach (var logStart in _conversionBufferPointers.Keys)
        {
            ReleaseTime(logStart);
        }

        _conversionBufferPointers.Clear();
        _conversionBufferPool.Clear(true);

        _cachedGpsCaIFWordStreams.Clear();

        // The handler is removed only after the word-stream cache has been cleared.
        _cachedGpsCaIFWordStreams.ItemRecycled -= RecycleGpsCaMemory;

        if (LastBuffer is not null)
        {
            _conversionBufferPool.Recycle(LastBuffer!);
        }

        _cachedA15Today.Clear();
        _cachedE5aWithDataToday.Clear();

        _byteMemoryPool.Clear(false);
        _doubleMemoryPool.Clear(false);
        _decimalMemoryPool.Clear(false);
        _gpsCaMemoryPool.Clear(true);

        // Disposed last, which unpins every CubicSegment array, so pointers from TakePinnedArray
        // must not be used after this.
        _pointerPool.Dispose();
    }

    /// <summary>
    /// Guards the sbyte pool and the pin records in _conversionBufferPointers. Every sbyte take,
    /// find, return and release method holds it.
    /// </summary>
    private readonly SyncLock _lockPowerToTrackingResults =
        new(nameof(_lockPowerToTrackingResults), IntConstants.ewj(6));

    /// <summary>
    /// Not allocated pinned, which is why TakePinned pins each buffer itself and keeps the handle.
    /// </summary>
    private readonly SizedArrayPool<sbyte> _conversionBufferPool =
        new(0, false, IntConstants.ewj(7));

    /// <summary>
    /// Log start mapped to each pinned address and its buffer and handle. The GnssTime.MinValue key
    /// serves as the fallback bucket in the find methods.
    /// </summary>
    private readonly Dictionary<GnssTime, Dictionary<nint, (sbyte[] Buffer, MemoryHandle Handle)>> _conversionBufferPointers =
        [];

    private readonly FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> _gpsCaDataCache;

    private readonly FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> _gpsCaDataIFBitsCache;

    private readonly FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, sbyte[][]> _cachedE5aWithoutDataToday;

    private readonly SyncLock _lockCachedGpsCaIFWordStreams =
        new(nameof(_lockCachedGpsCaIFWordStreams), IntConstants.ewj(6));

    private readonly FixedSizeDictionary<int, sbyte[][]> _cachedGpsCaIFWordStreams;

    private readonly FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, ReadOnlyMemory<byte>?[]> _cachedA15Today;

    private readonly FixedSizeDictionary<Range<GnssTime, GnssTimeSpan>, ReadOnlyMemory<byte>?[]> _cachedE5aWithDataToday;

    private readonly ArrayPool<byte> _byteMemoryPool =
        new(0, IntConstants.ewj(7));

    private readonly ArrayPool<double> _doubleMemoryPool =
        new(0, IntConstants.ewj(7));

    private readonly ArrayPool<decimal> _decimalMemoryPool =
        new(0, IntConstants.ewj(7));

    private readonly SegmentPool<double> _gpsCaMemoryPool =
        new(0, IntConstants.ewj(7));

    private readonly PinnedArrayPool<CubicSegment> _pointerPool =
        new();

    private readonly ConcurrentDictionary<CodeLengthSymbol, TimeIndexedCache> _trackers =
        new();

    private readonly SyncLock _powerAndDopplerResultsLock =
        new(nameof(_powerAndDopplerResultsLock), IntConstants.ewj(6));

    private readonly FixedSizeDictionary<GnssTime, ConcurrentDictionary<SignalType, decimal[]>> _cachedPowerAndDopplerValues;

    private readonly SingleCallGuard AlreadyDisposed = new();
}

/// <summary>
/// Pool of arrays that stay pinned for the pool's lifetime and are reused only at exactly the same
/// length. All state is guarded by _lock.
/// </summary>
internal sealed class PinnedArrayPool<T> : IDisposable where T : struct
{
    private readonly SyncLock _lock =
        new(nameof(_lock), IntConstants.ewj(6));

    /// <summary>
    /// Returned arrays ready for reuse, keyed by length.
    /// </summary>
    private readonly Dictionary<int, Stack<PinnedArray<T>>> _availableByLength = [];

    /// <summary>
    /// Arrays handed out and not yet returned, keyed by length. A return only counts if the entry
    /// is found here.
    /// </summary>
    private readonly Dictionary<int, List<PinnedArray<T>>> _inUseByLength = [];

    /// <summary>
    /// Maps every array ever allocated to its pinned address, which is how returns by pointer are
    /// resolved.
    /// </summary>
    private readonly Dictionary<nint, PinnedArray<T>> _byPointer = [];

    /// <summary>
    /// Every pin handle is kept here until Dispose, so arrays are never unpinned or freed earlier.
    /// </summary>
    private readonly List<MemoryHandle> _handles = [];

    private readonly SingleCallGuard _alreadyDisposed = new();

    /// <summary>
    /// Pops a free array of the same length or allocates a new one. Contents are uninitialized on
    /// first use and left over from earlier use on reuse.
    /// </summary>
    public unsafe T[] TakeArray(in int length, out nint pointer)
    {
        using (((BasicLock)_lock).Lock())
        {
            if (!_availableByLength.TryGetValue(length, out var available) || !available.TryPop(out var entry))
            {
                // Allocated on the pinned heap and also pinned through Memory.Pin, so the address
                // cannot move while the handle is held.
                var array = GC.AllocateUninitializedArray<T>(length, true);
                var handle = array.AsMemory().Pin();
                _handles.Add(handle);
                pointer = (nint)handle.Pointer;
                entry = new PinnedArray<T>(array, pointer);
                _byPointer[pointer] = entry;
            }

            if (!_inUseByLength.TryGetValue(length, out var inUse))
            {
                inUse = [];
                _inUseByLength[length] = inUse;
            }

            inUse.Add(entry);
            pointer = entry.Pointer;
            return entry.Array;
        }
    }

    /// <summary>
    /// Addresses the pool never issued are ignored. Returning the same pointer twice only pushes it
    /// once, because the second List.Remove finds nothing.
    /// </summary>
    public void ReturnArray(in nint pointer)
    {
        using (((BasicLock)_lock).Lock())
        {
            if (_byPointer.TryGetValue(pointer, out var entry))
            {
                var length = entry.Array.Length;

                // List.Remove matches the struct by its field values, that is the same array
                // reference and address, using a linear scan.
                if (_inUseByLength.TryGetValue(length, out var inUse) && inUse.Remove(entry))
                {
                    if (!_availableByLength.TryGetValue(length, out var available))
                    {
                        available = new Stack<PinnedArray<T>>();
                        _availableByLength[length] = available;
                    }

                    available.Push(entry);
                }
            }
        }
    }

    /// <summary>
    /// Same steps as ReturnArray for each pointer, but under a single lock acquisition for the
    /// whole batch.
    /// </summary>
    public void ReturnArrays(IEnumerable<nint> pointers)
    {
        using (((BasicLock)_lock).Lock())
        {
            foreach (var pointer in pointers)
            {
                if (_byPointer.TryGetValue(pointer, out var entry))
                {
                    var length = entry.Array.Length;

                    if (_inUseByLength.TryGetValue(length, out var inUse) && inUse.Remove(entry))
                    {
                        if (!_availableByLength.TryGetValue(length, out var available))
                        {
                            available = new Stack<PinnedArray<T>>();
                            _availableByLength[length] = available;
                        }

                        available.Push(entry);
                    }
                }
            }
        }
    }

    public bool IsDisposed => _alreadyDisposed.AlreadyCalled;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (_alreadyDisposed.CheckAlreadyCalled())
        {
            return;
        }

        if (!disposing)
        {
            return;
        }

        // Disposing the handles unpins all arrays, including any still in use. The lookups are
        // then cleared so later returns are ignored.
        using (((BasicLock)_lock).Lock())
        {
            foreach (var handle in _handles)
            {
                handle.Dispose();
            }

            _handles.Clear();
            _availableByLength.Clear();
            _inUseByLength.Clear();
            _byPointer.Clear();
        }
    }

    /// <summary>
    /// Pairs an array with its pinned address so the pool can move it between the in-use and
    /// available sets.
    /// </summary>
    private readonly struct PinnedArray<TItem> where TItem : struct
    {
        public PinnedArray(TItem[] array, nint pointer)
        {
            Array = array;
            Pointer = pointer;
        }

        public TItem[] Array { get; }

        public nint Pointer { get; }
    }
}

/// <summary>
/// ArrayPool whose arrays are created uninitialized, optionally on the pinned heap, and measured by
/// their Length.
/// </summary>
internal sealed class SizedArrayPool<T> : ArrayPool<T>
{
    public SizedArrayPool(int initialSize, bool pinned, int maxPoolSize)
        : base(
            length => GC.AllocateUninitializedArray<T>(length, pinned),
            static array => array.Length,
            initialSize,
            maxPoolSize)
    {
    }
}
