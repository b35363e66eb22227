/*
 * Generates NavIC ranging signals from a loaded NavicAlmanac and reads or writes that almanac
 * through streams. For each signal, the spreading code is chosen by signal type and paired with
 * navigation data for the satellite and a code-aligned time range. That data is built once per
 * satellite and range and shared through the caller's PinnedBufferCache, so concurrent requests
 * reuse a single build. Generation throws unless a NavicAlmanac has been loaded first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

/// <summary>
/// Represents a constellation of NavIC satellites.
/// </summary>
internal sealed class AlmanacConstellation : Constellation
{
    private const int DefaultCapacity = 10000;

    /// <summary>
    /// Guards the range-to-slots map in the cache and every slot read or write in
    /// GetNavigationData; it is held only for bookkeeping, never while data is built.
    /// </summary>
    private readonly SyncLock myCacheLock = new(StringTable.Get("", 62056), IntConstants.GetInt32(6));

    public AlmanacConstellation() : base(ConstellationType.Navic, ReferenceDatum)
    {
    }

    /// <summary>
    /// KeplerSatellite returns the same datum, so constellation and orbit maths share one set of
    /// WGS84 constants.
    /// </summary>
    internal static Datum ReferenceDatum
    {
        [DebuggerStepThrough]
        get => Datum.WGS84;
    }

    /// <summary>
    /// Sums the code length for every individual type the requested set expands to, so a type
    /// listed twice counts twice and types other than L5 SPS and S SPS add zero; only a sum above
    /// the fixed limit is rejected.
    /// </summary>
    private protected override void ValidateSignalCodeLengths(IEnumerable<SignalType> signalTypes)
    {
        int totalLength = 0;
        foreach (SignalType signalType in Signal.ExpandToIndividualTypes(signalTypes))
        {
            int codeLength;
            if (signalType == SignalType.NavicL5SPS)
            {
                // The length of satellite 1's code is taken as the length for the whole signal
                // type.
                codeLength = Melmevo.Gnss.NAV.CodeL5SPS.GetCode(1).Length;
            }
            else if (signalType == SignalType.NavicSSPS)
            {
                codeLength = Melmevo.Gnss.NAV.CodeSSPS.GetCode(1).Length;
            }
            else
            {
                codeLength = 0;
            }

            totalLength += codeLength;
        }

        if (totalLength > IntConstants.GetInt32(159))
        {
            throw new InvalidOperationException($"{ConstellationType}{StringTable.Get("", 60748)}");
        }
    }

    private protected sealed override SignedByteChunk GenerateSignal(PinnedBufferCache cache, Signal signal, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> interval, SimulationParams parameters)
    {
        // The navigation data build below needs a NavicAlmanac, so a missing or different almanac
        // stops generation before any work is done.
        if (Almanac is not NavicAlmanac almanac)
        {
            throw new InvalidOperationException(StringTable.Get("", 57779));
        }

        SignalType signalType = signal.SignalType;
        Satellite satellite = context.Satellite;
        int channel = context.Channel;
        // codeRange keys the cached navigation data and sets the generator's width, while the
        // returned offset travels with the bits into the chunk.
        int offset = Constellation.GetCodeAlignedRange(signal, in channel, context, in interval, out Range<GnssTime, GnssTimeSpan> codeRange);

        SignalGeneratorBase generator;
        if (signalType == SignalType.NavicL5SPS)
        {
            ReadOnlyMemory<byte>? navigationData = GetNavigationData(cache, satellite, almanac, in codeRange, parameters);
            sbyte[] code = Melmevo.Gnss.NAV.CodeL5SPS.GetCode(satellite.Id);
            sbyte[] negatedCode = Melmevo.Gnss.NAV.CodeL5SPS.GetNegatedCode(satellite.Id);
            double width = codeRange.Width.Seconds;
            // The generator starts at the requested interval's start, but its width comes from the
            // aligned range.
            GnssTime start = interval.Start;
            generator = new CodeSignal(cache, signal, in navigationData, in channel, code, negatedCode, in width, in start);
        }
        else if (signalType == SignalType.NavicSSPS)
        {
            ReadOnlyMemory<byte>? navigationData = GetNavigationData(cache, satellite, almanac, in codeRange, parameters);
            sbyte[] code = Melmevo.Gnss.NAV.CodeSSPS.GetCode(satellite.Id);
            sbyte[] negatedCode = Melmevo.Gnss.NAV.CodeSSPS.GetNegatedCode(satellite.Id);
            double width = codeRange.Width.Seconds;
            GnssTime start = interval.Start;
            generator = new CodeSignal(cache, signal, in navigationData, in channel, code, negatedCode, in width, in start);
        }
        else
        {
            // Unlike the length check, which lets other types add zero, generation refuses them.
            throw new NotSupportedException($"{StringTable.Get("", 61355)}{signalType}");
        }

        return new SignedByteChunk(generator.GetBits(), offset);
    }

    /// <summary>
    /// Each range maps to CacheSize slots indexed by satellite.Index: null means free (never built
    /// or a failed build), Empty means a build is running, and non-empty means finished. A thread
    /// that finds a free slot claims it by writing Empty and builds outside the lock; a thread that
    /// finds Empty waits.
    /// </summary>
    private ReadOnlyMemory<byte> GetNavigationData(PinnedBufferCache cache, Satellite satellite, NavicAlmanac almanac, in Range<GnssTime, GnssTimeSpan> range, SimulationParams parameters)
    {
        int index = satellite.Index;
        bool waitForOtherThread = false;
        ReadOnlyMemory<byte>?[] cachedData;
        using (myCacheLock.Lock())
        {
            if (cache.NullableRangeBackup.TryGetValue(range, out cachedData))
            {
                ReadOnlyMemory<byte>? entry = cachedData[index];
                if (!entry.HasValue)
                {
                    cachedData[index] = ReadOnlyMemory<byte>.Empty;
                }
                else if (entry.Value.Length > 0)
                {
                    return entry.Value;
                }
                else
                {
                    waitForOtherThread = true;
                }
            }
            else
            {
                cachedData = new ReadOnlyMemory<byte>?[CacheSize];
                cache.NullableRangeBackup.Add(range, cachedData);
                cachedData[index] = ReadOnlyMemory<byte>.Empty;
            }
        }

        if (waitForOtherThread)
        {
            ReadOnlyMemory<byte>? ready = ReadOnlyMemory<byte>.Empty;
            // A null slot also ends the loop, because null?.Length is null rather than 0; the
            // throw below then reports the failed build.
            while (ready?.Length == 0)
            {
                Thread.Yield();
                using (myCacheLock.Lock())
                {
                    ready = cachedData[index];
                }
            }

            return ready ?? throw new InvalidOperationException("The navigation data of this satellite and range was not built.");
        }

        ReadOnlyMemory<byte> data = ReadOnlyMemory<byte>.Empty;
        try
        {
            data = new CodeBuilder(satellite, almanac, in range, parameters).Build();
        }
        finally
        {
            // A build that throws or gives no data frees the slot, so that no request waits on it.
            using (myCacheLock.Lock())
            {
                cachedData[index] = data.Length > 0 ? data : null;
            }
        }

        return data;
    }

    public sealed override bool LoadAlmanac(Stream stream, in GnssTime simulationTime, Constellation[] simulatedConstellations = null)
    {
        // Almanac is replaced even when the stream yields no satellites; such an almanac is not
        // advanced to simulationTime, and false is returned.
        Almanac = NavicAlmanac.Load(stream, in simulationTime);
        if (Almanac.Satellites.Any())
        {
            Almanac.UpdateAlmanacForTime(in simulationTime);
            return true;
        }

        return false;
    }

    public override bool SaveAlmanac(Stream stream)
    {
        // Nothing is written unless the almanac is a NavicAlmanac with at least one non-null
        // satellite.
        if (Almanac is not NavicAlmanac almanac || !almanac.Satellites.Any(satellite => satellite != null))
        {
            return false;
        }

        return NavicAlmanac.Save(stream, almanac);
    }

    /// <summary>
    /// Length of every per-range slot array, taken as the smaller of two tabulated constants; any
    /// satellite.Index used for caching must be below it.
    /// </summary>
    internal static readonly int CacheSize = Math.Min(IntConstants.GetInt32(42), IntConstants.GetInt32(0));
}
