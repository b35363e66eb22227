/*
 * Holds the shared machinery for sample outputs: it sizes output in bytes and merges each
 * generator's sample buffer into one by bitwise OR, then leaves flushing and writer creation to
 * subclasses. MergeSegments hands two or three buffers to an OrSimd overload, which either runs
 * the span overload on the whole buffer or splits it across parallel workers. Any whole 64-bit
 * words left past the last full chunk are then ORed one at a time. The static constructor computes
 * the worker count and bit shifts once, and every OrSimd call reuses them. Failures go through
 * ReportException, and Dispose only records that it was called.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.Gnss.SatGen;

#nullable enable
public abstract partial class Output : Melmevo.Utilities.BasePropertyChanged, System.IDisposable
{
    private static readonly int degreeOfParallelism;
    private static readonly int degreeOfParallelismMinusOne;
    private static readonly int blockVectorShift;
    private static readonly int vectorShift;
    private static readonly int vectorElementShift;
    private readonly ChannelPlan channelPlan;
    private string _errorMessage = null!;

    private const int DefaultBufferSize = 2097152;

    public event System.EventHandler<System.IO.ErrorEventArgs>? Error;

    static Output()
    {
        // One worker per eight logical processors: 16 processors give 2 workers, and fewer than 8
        // give 0, which sends OrSimd down its serial path.
        degreeOfParallelism = Environment.ProcessorCount >> 3;
        degreeOfParallelismMinusOne = degreeOfParallelism - 1;
        // Each shift is a base-2 logarithm, so later code can multiply or divide by a chunk size
        // with a bit shift.
        vectorShift = BitOperations.Log2((uint)(Vector<ulong>.Count * IntConstants.GetInt(38)));
        vectorElementShift = BitOperations.Log2((uint)Vector<ulong>.Count);
        blockVectorShift = BitOperations.Log2((uint)(IntConstants.GetInt(3) / Vector<byte>.Count));
    }

    private protected Output(ChannelPlan channelPlan)
    {
        this.channelPlan = channelPlan;
    }

    /// <summary>
    /// Gets the channel plan.
    /// </summary>
    public ChannelPlan ChannelPlan
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => channelPlan;
    }

    /// <summary>
    /// Gets the error message.
    /// </summary>
    public string ErrorMessage
    {
        [System.Diagnostics.DebuggerStepThrough]
        get
        {
            // Null until ReportException or a subclass first sets it.
            return _errorMessage;
        }
        [System.Diagnostics.DebuggerStepThrough]
        [param: System.Diagnostics.CodeAnalysis.DisallowNull]
        protected set
        {
            _errorMessage = value;
            // Raising the notification here lets bound listeners see the message before the Error
            // event fires.
            base.OnPropertyChanged("ErrorMessage", false);
        }
    }

    public virtual long GetOutputByteCount(in GnssTimeSpan timeSpan)
    {
        // Only the first non-null channel is consulted, so all channels are taken to share its
        // chip rate and bit depth.
        Channel? channel = channelPlan.Channels.FirstOrDefault(x => x is not null);
        if (channel is null)
        {
            // With no usable channel there is nothing to write, so the size is zero.
            return 0;
        }
        // Sample count is seconds times the plan's highest sample rate, rounded, then divided by
        // the chip rate and multiplied by whole bytes per sample (bit depth shifted right by 3). A
        // 12-bit depth counts as 1 byte.
        return (long)Math.Round(timeSpan.SecondsDecimal * (decimal)channelPlan.MaxSampleRate) / channel.ChipRate * (channel.BitDepth >> 3);
    }

    internal virtual long GetOutputByteCount(in GnssTimeSpan timeSpan, Channel channel)
        => GetOutputByteCount(in timeSpan);

    private protected static ReadOnlyMemory<byte>[] GetSegmentViews(SatelliteSimulator settings)
        => settings.Generators.Select(x => (ReadOnlyMemory<byte>)x.Buffer.Data).ToArray();

    private protected Memory<byte> MergeSegments(SatelliteSimulator settings)
    {
        var inputs = settings.Generators.Select(x => x.Buffer).ToArray();
        var length = inputs.Length;
        // Accepts only one to three generator buffers.
        if (length is > 3 or 0)
        {
            throw new NotSupportedException($"Supporting only between 1 and 15 input signals. Provided {inputs.Length}");
        }
        if (inputs.Length == 2)
        {
            OrSimd(in inputs[0], in inputs[1]);
        }
        else if (inputs.Length == 3)
        {
            OrSimd(in inputs[0], in inputs[1], in inputs[2]);
        }
        // The first buffer is modified in place and holds the merged result. With a single
        // generator it is returned untouched.
        return inputs[0].Data;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private static void OrSimd(in PooledBuffer<byte> input, in PooledBuffer<byte> aux)
    {
        Memory<byte> inoutMemory = input.Data;
        ReadOnlyMemory<byte> auxMemory = aux.Data;
        var byteLength = inoutMemory.Length;
        // Number of whole chunks in the buffer; bytes past them are left for the tail loop below.
        var divisibleLength = byteLength >> vectorShift;
        // Small buffers, or fewer than two workers, are ORed on this thread.
        if (byteLength < IntConstants.GetInt(22) || degreeOfParallelism <= 1)
        {
            var inoutSpan = inoutMemory.Span;
            var auxSpan = auxMemory.Span;
            OrSimd(in inoutSpan, in auxSpan);
        }
        else
        {
            // Whole chunks per worker, rounded down to a multiple of 2^blockVectorShift. With 2
            // workers and 10 chunks this is at most 5.
            var rangeSize = (divisibleLength >> blockVectorShift) / degreeOfParallelism << blockVectorShift;
            var processingLength = rangeSize << vectorShift;
            // The last worker's byte length is every whole chunk the other workers left, so it
            // also absorbs the rounding loss.
            var remainder = divisibleLength - degreeOfParallelismMinusOne * rangeSize << vectorShift;
            Parallel.For(0, degreeOfParallelism, i =>
            {
                // Worker i starts at i times the standard byte length, so the slices are
                // contiguous and do not overlap. This lets workers write in parallel without
                // locking.
                var inoutRange = inoutMemory.Slice(i * processingLength, i == degreeOfParallelismMinusOne ? remainder : processingLength);
                var auxRange = auxMemory.Slice(i * processingLength, i == degreeOfParallelismMinusOne ? remainder : processingLength);
                var inoutSpan = inoutRange.Span;
                var auxSpan = auxRange.Span;
                OrSimd(in inoutSpan, in auxSpan);
            });
        }
        //  if any remainder, fold it
        if ((byteLength - (divisibleLength << vectorShift) >> vectorElementShift) > 0)
        {
            // Reinterprets the bytes as 64-bit words so the tail can be ORed a word at a time.
            var inoutResult = MemoryMarshal.Cast<byte, ulong>(inoutMemory.Span);
            var auxResult = MemoryMarshal.Cast<byte, ulong>(auxMemory.Span);
            // Starts at the first word after the whole chunks, so no word is ORed twice.
            for (int i = divisibleLength << vectorElementShift; i < inoutResult.Length; i++)
            {
                inoutResult[i] |= auxResult[i];
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private static void OrSimd(in PooledBuffer<byte> input, in PooledBuffer<byte> aux1, in PooledBuffer<byte> aux2)
    {
        Memory<byte> inoutMemory = input.Data;
        ReadOnlyMemory<byte> aux1Memory = aux1.Data;
        ReadOnlyMemory<byte> aux2Memory = aux2.Data;
        var byteLength = inoutMemory.Length;
        var divisibleLength = byteLength >> vectorShift;
        if (byteLength < IntConstants.GetInt(22) || degreeOfParallelism <= 1)
        {
            var inoutSpan = inoutMemory.Span;
            var aux1Span = aux1Memory.Span;
            var aux2Span = aux2Memory.Span;
            OrSimd(in inoutSpan, in aux1Span, in aux2Span);
        }
        else
        {
            // Splits the work exactly as the two-buffer overload does, with one more source slice
            // per worker.
            var rangeSize = (divisibleLength >> blockVectorShift) / degreeOfParallelism << blockVectorShift;
            var processingLength = rangeSize << vectorShift;
            var remainder = divisibleLength - degreeOfParallelismMinusOne * rangeSize << vectorShift;
            Parallel.For(0, degreeOfParallelism, i =>
            {
                var inoutRange = inoutMemory.Slice(i * processingLength, i == degreeOfParallelismMinusOne ? remainder : processingLength);
                var aux1Range = aux1Memory.Slice(i * processingLength, i == degreeOfParallelismMinusOne ? remainder : processingLength);
                var aux2Range = aux2Memory.Slice(i * processingLength, i == degreeOfParallelismMinusOne ? remainder : processingLength);
                var inoutSpan = inoutRange.Span;
                var aux1Span = aux1Range.Span;
                var aux2Span = aux2Range.Span;
                OrSimd(in inoutSpan, in aux1Span, in aux2Span);
            });
        }
        //  if any remainder, fold it
        if ((byteLength - (divisibleLength << vectorShift) >> vectorElementShift) > 0)
        {
            var inoutResult = MemoryMarshal.Cast<byte, ulong>(inoutMemory.Span);
            var aux1Result = MemoryMarshal.Cast<byte, ulong>(aux1Memory.Span);
            var aux2Result = MemoryMarshal.Cast<byte, ulong>(aux2Memory.Span);
            for (int i = divisibleLength << vectorElementShift; i < inoutResult.Length; i++)
            {
                // The result word takes every bit set in any of the three buffers.
                inoutResult[i] |= aux1Result[i] | aux2Result[i];
            }
        }
    }

    private protected void ReportException(System.Exception ex)
    {
        // Logs first, so the exception is recorded even if an Error handler throws.
        RLLogger.GetLogger().LogException(ex, true);
        ErrorMessage = ex.Message;
        Error?.Invoke(this, new System.IO.ErrorEventArgs(ex));
    }

    private readonly SingleCallGuard disposeGuard = new SingleCallGuard();

    /// <summary>
    /// Whether dispose was initiated at some point.
    /// </summary>
    public bool IsDisposed => disposeGuard.AlreadyCalled;

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Only the first call gets past this guard, so repeated Dispose calls return at once.
        if (disposeGuard.CheckAlreadyCalled())
        {
            return;
        }
    }

    /// <summary>
    /// Lets subclasses report whether samples for the simulator are still waiting to be written.
    /// </summary>
    internal abstract bool HasPendingData(SatelliteSimulator simulator);

    /// <summary>
    /// Subclasses build a writer over the given buffer for one channel.
    /// </summary>
    internal abstract SampleWriterBase CreateSignal(in System.Memory<byte> buffer, Channel channel, in double value);

    /// <summary>
    /// Subclasses push any buffered output to its destination.
    /// </summary>
    internal abstract void Flush();
}
#nullable restore
