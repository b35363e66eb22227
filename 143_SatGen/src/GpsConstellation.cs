/*
 * Generates per-satellite GPS chip data for each requested signal type and manages the almanac
 * that drives it. ValidateSignalTypes rejects signal sets that are too large before any work
 * starts. BuildSignalData computes the ionospheric delay and millisecond range, then sends each
 * signal type to its own modulator, passing the PRN codes for that satellite. Navigation data and
 * P-code are cached per range, with one slot per satellite. A null slot is unclaimed, an empty
 * array means another thread is building it, and a non-empty one is ready. The M-code buffer is
 * built once and then shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Ephemeris;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.GPS;
using Melmevo.Gnss.SatGen;

internal sealed class GpsConstellation : Constellation
{
    /// <summary>
    /// Each cache has its own lock, so a thread building navigation data does not block P-code or
    /// M-code lookups. GetPCode releases pCodeLock before it calls GetNavData, so the two locks are
    /// never held together.
    /// </summary>
    private readonly SyncLock navDataLock = new("GpsNavData", 6);
    private readonly SyncLock pCodeLock = new("GpsPCode", 6);
    private readonly SyncLock mCodeLock = new("GpsMCode", 6);

    /// <summary>
    /// This is the length of every per-range slot array, and satellite.Index is used as the index
    /// into it. For example, if SatellitesPerPass is 300, the arrays hold 254 entries, and any
    /// index of 254 or more throws IndexOutOfRangeException.
    /// </summary>
    internal static readonly int SatelliteSlots = Math.Min(254, SatGen.SatellitesPerPass);

    public GpsConstellation() : base(ConstellationType.Gps, GeodeticDatum)
    {
    }

    internal static Datum GeodeticDatum => Datum.WGS84;

    private protected override void ValidateSignalTypes(IEnumerable<SignalType> allSignalTypes)
    {
        // Adds the length of every code that one satellite of each expanded signal type would
        // need. Composite types count all of their parts, so GpsL5 adds both the L5I and L5Q
        // lengths, and GpsL5 together with GpsL1CA adds three code lengths. Unlisted types add 0.
        var maxConcurrency = 0;
        foreach (var signalType in Signal.ExpandToIndividualTypes(allSignalTypes))
        {
            maxConcurrency += signalType switch
            {
                SignalType.GpsL1CA => CodeL1CA.GetCode(1).Length,
                SignalType.GpsL1C => CodeL1C.GetCompositeCode(1).Length + CodeL1Co.GetCode(1).Length,
                SignalType.GpsL2C => CodeL2CL.GetCode(1).Length +
                                     CodeL2CM.GetCode(1).Length,
                SignalType.GpsL1P => CodeP.X1ACodeLength,
                SignalType.GpsL2P => CodeP.X1ACodeLength,
                SignalType.GpsL5 => CodeL5I.GetCode(1).Length +
                                    CodeL5Q.GetCode(1).Length,
                SignalType.GpsL5I => CodeL5I.GetCode(1).Length,
                SignalType.GpsL5Q => CodeL5Q.GetCode(1).Length,
                SignalType.GpsL1M => CodeM.Code.Length,
                SignalType.GpsL2M => CodeM.Code.Length,
                _ => 0
            };
        }
        // The check is against the sum over all types, not the largest single type, so adding one
        // more signal type can make a valid set fail.
        if (maxConcurrency > ThreadingHelpers.MaximumConcurrency)
        {
            throw new InvalidOperationException(
                $"{ConstellationType} signals exceed the number that can be simulated concurrently.");
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private protected override int GetMaxCodeTasksCore(Signal signal, Satellite satellite, out ChannelSlot? channelInfo)
    {
        var signalType = signal.SignalType;
        // Integer division truncates. For example, a carrier period of 1000 with an M-code length
        // of 300 gives 3 tasks. A code longer than the period gives 0.
        if (signalType is SignalType.GpsL1M or SignalType.GpsL2M)
        {
            channelInfo = null;
            return signal.CarrierPeriod / CodeM.Code.Length;
        }
        // The result depends only on the L5 source, so every satellite gets the same bound and no
        // channel slot is reported.
        if (signalType == SignalType.GpsL5Q)
        {
            channelInfo = null;
            return Signal.FindSatelliteSource(CodeLengthSymbol.L5).Last;
        }
        return base.GetMaxCodeTasksCore(signal, satellite, out channelInfo);
    }

    private protected sealed override SignedByteChunk BuildSignalData(
        PinnedBufferCache p,
        Signal signal,
        SatelliteContext space,
        in Range<GnssTime, GnssTimeSpan> timeRange,
        SimulationParams simulationParams)
    {
        // Every branch below reads orbits through YumaAlmanac, so any other almanac type stops the
        // build here, before any chips are generated.
        if (Almanac is not YumaAlmanac almanac)
        {
            throw new InvalidOperationException("Only orbital almanac expected for GPS.");
        }
        var signalType = signal.SignalType;
        var svImpl = space.SvImpl;
        var signalDelayChannel = space.SignalDelayChannel;
        // msRange is produced here and used by every branch below as the cache key, the time width
        // and the second-of-week. The returned delay travels with the chips in the result chunk.
        var ionosphericDelayM = GetIonoDelay(signal, in signalDelayChannel, space, in timeRange, out var msRange);
        sbyte[] chips;
        // M-code ignores the satellite and nav data. It is taken from the shared buffer, which is
        // sized by this range's width only the first time it is built.
        var isMCode = signalType is SignalType.GpsL1M or SignalType.GpsL2M;
        if (isMCode)
        {
            var msRangeWidthSec = msRange.Width.Seconds;
            chips = GetMCode(p, signal, in msRangeWidthSec);
        }
        else
        {
            var startTime = timeRange.Start;
            switch (signalType)
            {
                case SignalType.GpsL5Q:
                    {
                        // The L5Q modulator is given null navigation data and the NH20 sequence,
                        // while L5I below gets navigation data and NH10.
                        ReadOnlyMemory<byte>? noNavData = null;
                        var code = CodeL5Q.GetCode(svImpl.Id);
                        var negatedCode = CodeL5Q.GetNegatedCode(svImpl.Id);
                        var nh = NeumanHoffman.NH20;
                        var negatedNh = NeumanHoffman.NegatedNH20;
                        var deltaTSec = msRange.Width.Seconds;
                        var secondOfWeek = msRange.Start.GpsSecondOfWeekDouble;
                        chips = new NegatedCodeModulator(p, signal, in noNavData, in signalDelayChannel, code, negatedCode, nh, negatedNh,
                            in deltaTSec, secondOfWeek, in startTime, StateFlag.None).GenerateData();
                        break;
                    }
                case SignalType.GpsL1CA:
                    {
                        // This is the only branch that reads the locked navigation cache. GetPCode
                        // reaches the same cache indirectly.
                        ReadOnlyMemory<byte>? navData = GetNavData(p, svImpl, almanac, in msRange, simulationParams);
                        var c = CodeL1CA.GetCode(svImpl.Id);
                        var negatedCode = CodeL1CA.GetNegatedCode(svImpl.Id);
                        var deltaTSec = msRange.Width.Seconds;
                        chips = new CodeSignal(p, signal, in navData, in signalDelayChannel, c, negatedCode, in deltaTSec, in startTime).GenerateData();
                        break;
                    }
                case SignalType.GpsL1P or SignalType.GpsL2P:
                    {
                        chips = GetPCode(p, signal, svImpl, in signalDelayChannel, in msRange, in startTime, almanac, simulationParams);
                        break;
                    }
                case SignalType.GpsL1C:
                    {
                        // The L1C and L2C navigation payloads are built again on each call and are
                        // not cached.
                        var navData = new PrimaryCodeSignal(svImpl, almanac, in msRange, simulationParams).GetPayloadMemory();
                        var cs = CodeL1C.GetCompositeCode(svImpl.Id);
                        var unmodOcd = CodeL1Co.GetCode(svImpl.Id);
                        var deltaTSec = msRange.Width.Seconds;
                        var secondOfWeek = msRange.Start.GpsSecondOfWeekDouble;
                        chips = new CompositeCodeModulator(p, signal, in navData, in signalDelayChannel, cs, unmodOcd, in deltaTSec, secondOfWeek,
                            in startTime).GenerateData();
                        break;
                    }
                case SignalType.GpsL2C:
                    {
                        var navData = new PrimaryNavSource(p, svImpl, almanac, in msRange, simulationParams).GetPayloadMemory();
                        var cm = CodeL2CM.GetCode(svImpl.Id);
                        var negatedCm = CodeL2CM.GetNegatedCode(svImpl.Id);
                        var cl = CodeL2CL.GetCode(svImpl.Id);
                        chips = new L2CSignalBuilder(p, signal, in navData, in signalDelayChannel, cm, negatedCm, cl, in msRange, in startTime).GenerateData();
                        break;
                    }
                case SignalType.GpsL5I:
                    {
                        ReadOnlyMemory<byte>? navData = new SecondaryNavSource(p, svImpl, almanac, in msRange, simulationParams).GetPayloadMemory();
                        var i = CodeL5I.GetCode(svImpl.Id);
                        var negatedCode = CodeL5I.GetNegatedCode(svImpl.Id);
                        var nh = NeumanHoffman.NH10;
                        var negatedNh = NeumanHoffman.NegatedNH10;
                        var deltaTSec = msRange.Width.Seconds;
                        var secondOfWeek = msRange.Start.GpsSecondOfWeekDouble;
                        chips = new NegatedCodeModulator(p, signal, in navData, in signalDelayChannel, i, negatedCode, nh, negatedNh,
                            in deltaTSec, secondOfWeek, in startTime, StateFlag.None).GenerateData();
                        break;
                    }
                default:
                    throw new NotSupportedException($"The following signal type is not supported: {signalType}");
            }
        }
        return new SignedByteChunk(chips, ionosphericDelayM);
    }

    /// <summary>
    /// Returns the navigation frame for one satellite and range. If another thread is building the
    /// same frame, the caller waits for that build instead of starting a second one.
    /// </summary>
    private ReadOnlyMemory<byte> GetNavData(
        PinnedBufferCache simulator,
        Satellite satellite,
        YumaAlmanac almanac,
        in Range<GnssTime, GnssTimeSpan> msRange,
        SimulationParams simulationParams)
    {
        var satelliteIndex = satellite.Index;
        var waitForAnother = false;

        ReadOnlyMemory<byte>?[]? chunks;
        ReadOnlyMemory<byte>? chunk = null;
        using (navDataLock.Lock())
        {
            // The whole lookup is done under one lock, so exactly one caller can turn a null slot
            // into the empty "in progress" marker and become its builder.
            if (simulator.NullableRangeCache.TryGetValue(msRange, out chunks))
            {
                chunk = chunks[satelliteIndex];
                if (chunk == null)
                {
                    chunks[satelliteIndex] = Array.Empty<byte>();
                }
                else if (chunk.Value.Length > 0)
                {
                    return chunk.Value;
                }
                else
                {
                    // An empty slot means a build is already running. chunks is not null on this
                    // path because TryGetValue returned true.
                    waitForAnother = true;
                }
            }
            else
            {
                chunks = new ReadOnlyMemory<byte>?[SatelliteSlots];
                simulator.NullableRangeCache.Add(msRange, chunks);
                chunks[satelliteIndex] = Array.Empty<byte>();
            }
        }

        if (waitForAnother)
        {
            // The loop ends on a non-empty result, or on null when the builder's finally frees the
            // slot. In the null case the throw below reports the failed build instead of spinning
            // forever.
            while (chunk?.Length == 0)
            {
                Thread.Yield();
                using (navDataLock.Lock())
                {
                    chunk = chunks[satelliteIndex];
                }
            }

            return chunk ?? throw new InvalidOperationException("The navigation data of this satellite and range was not built.");
        }

        // This starts empty, so a constructor that throws leaves Length 0 and the finally resets
        // the slot to null.
        ReadOnlyMemory<byte> chunk_ = ReadOnlyMemory<byte>.Empty;
        try
        {
            chunk_ = new NavFrameWriter(satellite, almanac, in msRange, simulationParams).GetPayloadMemory();
        }
        finally
        {
            // A build that throws or gives no data frees the slot, so that no request waits on it.
            using (navDataLock.Lock())
            {
                chunks[satelliteIndex] = chunk_.Length > 0 ? chunk_ : null;
            }
        }

        return chunk_;
    }

    /// <summary>
    /// Uses the same claim-or-wait protocol as GetNavData, but for P-code chips keyed by
    /// satellite.Index.
    /// </summary>
    private sbyte[] GetPCode(
        PinnedBufferCache p,
        Signal signal,
        Satellite satellite,
        in int signalDelayChannel,
        in Range<GnssTime, GnssTimeSpan> msRange,
        in GnssTime startTime,
        YumaAlmanac almanac,
        SimulationParams simulationParams)
    {
        var svIndex = satellite.Index;
        var waitForAnother = false;
        sbyte[][]? chunks;
        using (pCodeLock.Lock())
        {
            // A null slot is claimed by storing an empty array, and a non-empty array is returned
            // as is.
            if (p.SbyteRangeBuffer.TryGetValue(msRange, out chunks))
            {
                var array = chunks[svIndex];
                if (array == null)
                {
                    chunks[svIndex] = Array.Empty<sbyte>();
                }
                else if (array.Length > 0)
                {
                    return array;
                }
                else
                {
                    waitForAnother = true;
                }
            }
            else
            {
                chunks = new sbyte[SatelliteSlots][];
                p.SbyteRangeBuffer.Add(msRange, chunks);
                chunks[svIndex] = Array.Empty<sbyte>();
            }
        }

        if (waitForAnother)
        {
            // The waiter re-reads the slot without the lock. It exits only once the builder has
            // stored its chips, and a zero-length result would keep it looping.
            while (chunks[svIndex].Length == 0)
            {
                Thread.Yield();
            }
            return chunks[svIndex];
        }

        // Navigation data is fetched after pCodeLock is released, so building P-code for one
        // satellite does not block P-code lookups for the others.
        var navData = GetNavData(p, satellite, almanac, in msRange, simulationParams);
        var chunk = new CodeBuilder2(p, signal, satellite, in navData, in signalDelayChannel, in msRange, in startTime).GenerateData();
        chunks[svIndex] = chunk;
        return chunk;
    }

    /// <summary>
    /// Builds the buffer on the first call, from GnssTime.MinValue with that call's signal and
    /// width. Later calls return the same array, whatever signal or width they pass.
    /// </summary>
    private sbyte[] GetMCode(PinnedBufferCache p, Signal signal, in double widthSeconds)
    {
        sbyte[] buffer;
        using (mCodeLock.Lock())
        {
            var last = p.LastBuffer;
            if (last == null)
            {
                var startTime = GnssTime.MinValue;
                p.LastBuffer = last = new BufferBuilder(p, signal, widthSeconds, in startTime).GenerateData();
            }
            buffer = last;
        }
        return buffer;
    }

    /// <summary>
    /// Creates an empty YumaAlmanac when none exists, then fills it. If Almanac holds another type,
    /// the cast throws InvalidCastException.
    /// </summary>
    internal override void ApplyEphemerisLibrary(EphemerisLibrary library)
    {
        if (Almanac == null)
        {
            Almanac = new YumaAlmanac();
        }
        ((YumaAlmanac)Almanac).LoadFromEphemeris(library);
    }

    public sealed override bool LoadAlmanac(Stream stream, in GnssTime simulationTime, Constellation[]? constellations = null)
    {
        // Almanac is replaced even when the stream has no satellites, so a failed load still
        // discards the previous almanac.
        Almanac = YumaAlmanac.ReadFromStream(stream, in simulationTime);
        if (Almanac.Satellites.Any())
        {
            Almanac.UpdateAlmanacForTime(in simulationTime);
            return true;
        }
        return false;
    }

    public override bool SaveAlmanac(Stream stream)
    {
        // Returns false without writing anything when the almanac is not a YumaAlmanac or every
        // satellite entry is null.
        if (Almanac is not YumaAlmanac almanac || !almanac.Satellites.Any(satellite => satellite != null))
        {
            return false;
        }
        return YumaAlmanac.WriteToStream(stream, almanac);
    }
}
