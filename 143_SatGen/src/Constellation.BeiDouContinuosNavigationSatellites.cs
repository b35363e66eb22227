/*
 * Builds the sampled code and data bits for each BeiDou satellite signal, and loads and saves the
 * BeiDou almanac those bits depend on. GenerateSatelliteSignal needs an almanac set by
 * LoadAlmanac. It works out the code range and delay, picks a payload builder and a code modulator
 * from the signal type and the channel slot's source, and wraps the bits with the delay. B1I and
 * B2I go through GetB1ICodeBits instead. There, threads share results through a cache keyed by
 * code range that holds one slot per satellite index and is guarded by signalBufferLock.
 * ValidateSignalCodeLength runs separately and rejects enabled signal sets whose summed code
 * lengths are too large.
 */
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.BDS;
using Melmevo.Gnss.SatGen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed class BeiDouConstellation : Constellation
{
    private const int BufferSizeIncrement = 10000;
    internal const double ElevationMaskRadians = 0.08726646259971647;
    /// <summary>
    /// Guards the lookup, the insert into cache.SbyteRangeBackup and the claiming of a satellite
    /// slot in GetB1ICodeBits; the finished bits are stored after the lock is released.
    /// </summary>
    private readonly SyncLock signalBufferLock = new SyncLock("SignalBuffer", 7);

    /// <summary>
    /// The base class receives the BeiDou type and the CGCS2000 datum from ReferenceDatum.
    /// </summary>
    public BeiDouConstellation() : base(ConstellationType.BeiDou, ReferenceDatum)
    {
    }

    /// <summary>The elliptical Earth model for CGCS2000.</summary>
    internal static Datum ReferenceDatum
    {
        [DebuggerStepThrough]
        get => Datum.CGCS2000;
    }

    /// <summary>
    /// Adds up code lengths across the individual types expanded from the enabled set, using
    /// satellite 1's codes as the measure. Data-plus-pilot types also count their secondary or
    /// overlay codes, so B1C adds the B1CI composite, B1CQ and B1Co lengths. Unlisted types add 0.
    /// </summary>
    private protected override void ValidateSignalCodeLength(IEnumerable<SignalType> enabledSignalTypes)
    {
        var bufferSize = 0;
        foreach (var signalType in Signal.ExpandToIndividualTypes(enabledSignalTypes)) {
            bufferSize += signalType switch
            {
                SignalType.B1I => CodeB1I.GetCode(1).Length,
                SignalType.B2I => CodeB1I.GetCode(1).Length,
                SignalType.B3I => CodeB3I.GetCode(1).Length,
                SignalType.B1C => CodeB1CI.GetCompositeCode(1).Length + CodeB1CQ.GetCode(1).Length + CodeB1Co.GetCode(1).Length,
                SignalType.B1CI => CodeB1CI.GetCompositeCode(1).Length + CodeB1Co.GetCode(1).Length,
                SignalType.B1CQ => CodeB1CQ.GetCode(1).Length + CodeB1Co.GetCode(1).Length,
                SignalType.B2a => CodeB2aI.GetCode(1).Length + CodeB2aQ.GetCode(1).Length,
                SignalType.B2aI => CodeB2aI.GetCode(1).Length,
                SignalType.B2aQ => CodeB2aQ.GetCode(1).Length,
                SignalType.B2bI => CodeB2bI.GetCode(1).Length,
                _ => 0
            };
        }
        // Only a total strictly above 1000000 throws; a total of exactly 1000000 passes.
        if (bufferSize > 1000000) {
            throw new InvalidOperationException($"{ConstellationType} constellation: too many signals with full periods have been requested.");
        }
    }

    /// <summary>
    /// Returns the generated bits paired with the delay that ComputeCodeRange reports, so callers
    /// get both the samples and their required offset.
    /// </summary>
    private protected sealed override SignedByteChunk GenerateSatelliteSignal(PinnedBufferCache cache, Signal signal, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> signalRange, SimulationParams simulationParams)
    {
        // Almanac is only set by LoadAlmanac, so calling this first, or loading a different
        // almanac type, fails here.
        if (Almanac is not BeiDouAlmanac almanac) {
            throw new InvalidOperationException("The almanac must be loaded before the signals are built.");
        }

        var satellite = context.Satellite;
        var signalIdx = context.SignalIndex;
        var channelSlot = context.ChannelSlot;
        // A missing channel slot means the signal has no configured source, so no payload builder
        // can be chosen.
        if (channelSlot is null) {
            throw new NotSupportedException($"Signal not supported: {signal.SignalType}");
        }

        // codeRange is the time span of code to produce; its width and start feed every generator
        // below, and the returned delay is carried into the chunk.
        var requiredDelay = ComputeCodeRange(signal, in signalIdx, context, in signalRange, out var codeRange);
        var signalStart = signalRange.Start;

        sbyte[] bits;
        // B1I and B2I share one cache keyed only by code range and satellite index, so when both
        // are built for the same range, the second reuses the first one's bits.
        if (signal.SignalType is SignalType.B1I or SignalType.B2I) {
            bits = GetB1ICodeBits(cache, signal, satellite, channelSlot, in codeRange, in signalStart, almanac, simulationParams);
        }
        else {
            var widthSeconds = codeRange.Width.Seconds;
            var codeStartSecondOfWeek = codeRange.Start.BeiDouSecondOfWeekDouble;
            ReadOnlyMemory<byte>? payload;
            SignalGeneratorBase generator;
            switch (signal.SignalType) {
                case SignalType.B3I:
                    // With a D1 source, the data is also modulated by the NH20 secondary code with
                    // StateFlag.Minor; any other source uses CodeSignal with the primary code
                    // alone.
                    if (channelSlot.Source == CodeLengthSymbol.D1) {
                        payload = new BeiDouMessageGenerator(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                        generator = new NegatedCodeModulator(cache, signal, in payload, in signalIdx, CodeB3I.GetCode(satellite.Id), CodeB3I.GetNegatedCode(satellite.Id), NeumanHoffman.NH20, NeumanHoffman.NegatedNH20, in widthSeconds, codeStartSecondOfWeek, in signalStart, StateFlag.Minor);
                    }
                    else {
                        payload = new BeiDouNavFrameBuilder(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                        generator = new CodeSignal(cache, signal, in payload, in signalIdx, CodeB3I.GetCode(satellite.Id), CodeB3I.GetNegatedCode(satellite.Id), in widthSeconds, in signalStart);
                    }
                    break;
                case SignalType.B1CI:
                    // B1CI accepts only a CNav1 source; its data rides on the composite code
                    // together with the B1Co overlay.
                    if (channelSlot.Source != CodeLengthSymbol.CNav1) {
                        throw new NotSupportedException($"{channelSlot.Source}: this OC Signal type is not supported.");
                    }
                    var navigationData = new BdsNavigationMessageBuilder(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                    generator = new CompositeCodeModulator(cache, signal, in navigationData, in signalIdx, CodeB1CI.GetCompositeCode(satellite.Id), CodeB1Co.GetCode(satellite.Id), in widthSeconds, codeStartSecondOfWeek, in signalStart);
                    break;
                case SignalType.B1CQ:
                    // The pilot component carries no navigation data, so only the primary code and
                    // the B1Co overlay shape the bits.
                    payload = null;
                    generator = new NegatedCodeModulator(cache, signal, in payload, in signalIdx, CodeB1CQ.GetCode(satellite.Id), CodeB1CQ.GetNegatedCode(satellite.Id), CodeB1Co.GetCode(satellite.Id), CodeB1Co.GetNegatedCode(satellite.Id), in widthSeconds, codeStartSecondOfWeek, in signalStart, StateFlag.Major);
                    break;
                case SignalType.B2aI:
                    if (channelSlot.Source != CodeLengthSymbol.CNav2) {
                        throw new NotSupportedException($"{channelSlot.Source}: this OC Signal type is not supported.");
                    }
                    payload = new BeiDouD1MessageBuilder(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                    generator = new NegatedCodeModulator(cache, signal, in payload, in signalIdx, CodeB2aI.GetCode(satellite.Id), CodeB2aI.GetNegatedCode(satellite.Id), CodeB2aI.SecondaryCode, CodeB2aI.NegatedSecondaryCode, in widthSeconds, codeStartSecondOfWeek, in signalStart, StateFlag.Major);
                    break;
                case SignalType.B2aQ:
                    // Like B1CQ, B2aQ is data-free and combines its primary code with the
                    // CodeB2aQo code.
                    payload = null;
                    generator = new NegatedCodeModulator(cache, signal, in payload, in signalIdx, CodeB2aQ.GetCode(satellite.Id), CodeB2aQ.GetNegatedCode(satellite.Id), CodeB2aQo.GetCode(satellite.Id), CodeB2aQo.GetNegatedCode(satellite.Id), in widthSeconds, codeStartSecondOfWeek, in signalStart, StateFlag.Major);
                    break;
                case SignalType.B2bI:
                    // For B2bI the payload builder depends on the source, CNav3 or PppB2b; every
                    // other source is rejected before a generator is made.
                    if (channelSlot.Source == CodeLengthSymbol.CNav3) {
                        payload = new BeiDouD2MessageBuilder(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                    }
                    else if (channelSlot.Source == CodeLengthSymbol.PppB2b) {
                        payload = new BeiDouNavigationSignal(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
                    }
                    else {
                        throw new NotSupportedException($"{channelSlot.Source}: this OC Signal type is not supported.");
                    }
                    generator = new CodeSignal(cache, signal, in payload, in signalIdx, CodeB2bI.GetCode(satellite.Id), CodeB2bI.GetNegatedCode(satellite.Id), in widthSeconds, in signalStart);
                    break;
                default:
                    throw new NotSupportedException($"Not a supported signal: {signal.SignalType}");
            }
            // All branches converge here, and any branch that did not assign a generator has
            // already thrown.
            bits = generator.GetBits();
        }
        return new SignedByteChunk(bits, requiredDelay);
    }

    /// <summary>
    /// Each cache slot has three states. Null means not started, and the caller claims it by
    /// storing an empty array. A non-empty array means the bits are ready and are returned. An
    /// empty array means another thread is building them, so the caller waits.
    /// </summary>
    private sbyte[] GetB1ICodeBits(PinnedBufferCache cache, Signal signal, Satellite satellite, ChannelSlot channelSlot, in Range<GnssTime, GnssTimeSpan> codeRange, in GnssTime signalStart, BeiDouAlmanac almanac, SimulationParams simulationParams)
    {
        var mustWait = false;
        sbyte[][] satelliteBits;
        using (var @lock = signalBufferLock.Lock())
        {
            if (cache.SbyteRangeBackup.TryGetValue(codeRange, out satelliteBits))
            {
                var cachedBits = satelliteBits[satellite.Index];
                if (cachedBits == null)
                {
                    // an empty array marks a generation in progress
                    satelliteBits[satellite.Index] = Array.Empty<sbyte>();
                }
                else if (cachedBits.Length != 0)
                {
                    return cachedBits;
                }
                else
                {
                    mustWait = true;
                }
            }
            else
            {
                // The per-range array has CacheSlotCount entries, so satellite.Index must be below
                // 63 or indexing throws.
                satelliteBits = new sbyte[CacheSlotCount][];
                cache.SbyteRangeBackup.Add(codeRange, satelliteBits);
                satelliteBits[satellite.Index] = Array.Empty<sbyte>();
            }
        }

        if (mustWait)
        {
            // another thread is building these bits, so just wait until they have been created
            while (satelliteBits[satellite.Index].Length == 0)
            {
                Thread.Yield();
            }
            return satelliteBits[satellite.Index];
        }

        var widthSeconds = codeRange.Width.Seconds;
        // This path passes channelSlot.Last as the signal index, where the other signal types use
        // context.SignalIndex.
        var lastIndex = channelSlot.Last;
        ReadOnlyMemory<byte>? payload;
        SignalGeneratorBase generator;
        if (channelSlot.Source == CodeLengthSymbol.D1)
        {
            payload = new BeiDouMessageGenerator(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
            generator = new NegatedCodeModulator(cache, signal, in payload, in lastIndex, CodeB1I.GetCode(satellite.Id), CodeB1I.GetNegatedCode(satellite.Id), NeumanHoffman.NH20, NeumanHoffman.NegatedNH20, in widthSeconds, codeRange.Start.BeiDouSecondOfWeekDouble, in signalStart, StateFlag.Minor);
        }
        else
        {
            payload = new BeiDouNavFrameBuilder(satellite, almanac, in codeRange, simulationParams).GetPayloadMemory();
            generator = new CodeSignal(cache, signal, in payload, in lastIndex, CodeB1I.GetCode(satellite.Id), CodeB1I.GetNegatedCode(satellite.Id), in widthSeconds, in signalStart);
        }
        var bits = generator.GetBits();
        // Storing the result releases any threads spinning on this slot.
        satelliteBits[satellite.Index] = bits;
        return bits;
    }

    /// <summary>
    /// Parses the stream and replaces Almanac even when parsing yields no satellites. It returns
    /// true only if at least one satellite entry is non-null, and only then advances the almanac to
    /// loadDateTime.
    /// </summary>
    public sealed override bool LoadAlmanac(Stream leftOverAlmanac, in GnssTime loadDateTime, Constellation[] otherConstellations = null)
    {
        Almanac = BeiDouAlmanac.ParseAlmanac(leftOverAlmanac, in loadDateTime);
        if (Almanac.Satellites.Any(s => s != null))
        {
            Almanac.UpdateAlmanacForTime(in loadDateTime);
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool SaveAlmanac(Stream outputStream)
    {
        // Writes only when a BeiDou almanac with at least one satellite is loaded; otherwise it
        // returns false without touching the stream.
        if (Almanac is BeiDouAlmanac beiDouAlmanac && beiDouAlmanac.Satellites.Any(s => s != null))
        {
            return BeiDouAlmanac.WriteAlmanac(outputStream, beiDouAlmanac);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Sets the size of each per-range slot array in the B1I/B2I bit cache.
    /// </summary>
    internal static readonly int CacheSlotCount = 63;
}
