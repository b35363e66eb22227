/*
 * Builds SBAS signals on the WGS84 datum. Before generation, the combined code length of the
 * requested signals is checked against a limit. GenerateSignal then builds an SBAS message from
 * the almanac and spreads it with the satellite's L1 code. One ionospheric grid model is kept per
 * opcode in a dictionary guarded by a lock. The almanac is read and written through FileAlmanac,
 * and LoadAlmanac must set it before GenerateSignal, which throws without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Gnss.SBAS;

internal sealed class SbasConstellation : Constellation
{
    internal static readonly int SatelliteIndexFloor = Math.Min(120, 0);

    private readonly Dictionary<Opcode, IonosphericGridModel> _ionoModels = new();
    private readonly SyncLock _ionoModelsLock = new(nameof(_ionoModelsLock), LockLevels.Database_05);

    public SbasConstellation() : base(ConstellationType.SBAS, Wgs84Datum)
    {
    }

    internal static Datum Wgs84Datum => Datum.WGS84;

    /// <summary>
    /// Expands the signal set to individual types and adds the PRN 120 code length for each G1_CA
    /// or G5_I entry, with any other type adding nothing; a total above 125 throws.
    /// </summary>
    private protected override void ValidateSignalCodeLength(IEnumerable<SignalType> signals)
    {
        int bufferSize = 0;
        foreach (SignalType signal in Signal.ExpandToIndividualTypes(signals))
        {
            bufferSize += signal switch
            {
                SignalType.G1_CA => CodeL1.GetCode(120).Length,
                SignalType.G5_I => CodeL5I.GetCode(120).Length,
                _ => 0,
            };
        }

        if (bufferSize > 125)
        {
            throw new InvalidOperationException($"{ConstellationType} signal length exceeded");
        }
    }
    
    /// <summary>
    /// Needs an almanac and a KML request mode, and accepts only G1_CA whose source is L1_Ca; every
    /// other combination throws.
    /// </summary>
    private protected override SignedByteChunk GenerateSignal(PinnedBufferCache builder, Signal signal, SatelliteContext satTable, in Range<GnssTime, GnssTimeSpan> range, SimulationParams simulationParams)
    {
        if (Almanac == null)
        {
            throw new InvalidOperationException("Almanac is required to build satellite generator parameters");
        }

        Satellite sat = satTable.Sat;
        int id = satTable.Id;
        ChannelSlot tableEntry;
        if (satTable.KmlRequestMode == null)
        {
            throw new NotSupportedException($"Cannot build generator for non-KML signal {signal.SignalType}");
        }

        tableEntry = satTable.KmlRequestMode;
        // The returned idx tags the output chunk, and payload is the span the navigation message
        // is built over.
        int idx = Constellation.ru(signal, in id, satTable, in range, out Range<GnssTime, GnssTimeSpan> payload);

        SignalGeneratorBase navParams;
        if (signal.SignalType is SignalType.G1_CA)
        {
            if (tableEntry.Source == CodeLengthSymbol.L1_Ca)
            {
                ReadOnlyMemory<byte>? navBytes = new SbasMessageBuilder(builder, sat, Almanac, in payload, simulationParams).Build();
                // Message bytes are paired with the satellite's code and its negated code,
                // together with the payload width in seconds and the range start.
                navParams = new CodeSignal(builder, signal, in navBytes, in id, CodeL1.GetCode(sat.Id), CodeL1.GetNegatedCode(sat.Id), payload.Width.Seconds, range.Start);
            }
            else
            {
                throw new NotSupportedException($"{tableEntry.Source} is not supported for GPS constellation");
            }
        }
        else
        {
            throw new NotSupportedException($"Unsupported signal for GPS constellation: {signal.SignalType}");
        }

        return new SignedByteChunk(navParams.GetBits(), idx);
    }

    /// <summary>
    /// Creating the model inside the lock means concurrent callers with the same key get one shared
    /// instance, and later calls return that same object.
    /// </summary>
    internal IonosphericGridModel GetOrCreateSatelliteData(Opcode key)
    {
        using (_ionoModelsLock.Lock())
        {
            if (!_ionoModels.TryGetValue(key, out IonosphericGridModel? data))
            {
                data = new IonosphericGridModel(key);
                _ionoModels[key] = data;
            }

            return data;
        }
    }
    
    public override int SatIdToSatIndex(in int id) => GeostationarySatellite.IdToIndex(in id);

    public override int SatIndexToSatId(in int index) => GeostationarySatellite.IndexToId(in index);

    public sealed override bool LoadAlmanac(Stream s, in GnssTime time, Constellation[]? constellations = null)
    {
        // A null constellation list becomes an empty array, and Almanac is assigned even when it
        // turns out empty and false is returned.
        Almanac = FileAlmanac.Load(s, constellations ?? Array.Empty<Constellation>());

        // The almanac is advanced to the given time only when it holds at least one satellite.
        if (Almanac.Satellites.Any())
        {
            Almanac.UpdateAlmanacForTime(in time);
            return true;
        }

        return false;
    }

    public override bool SaveAlmanac(Stream s)
    {
        // Nothing is written, and false is returned, when the almanac is not a FileAlmanac or
        // contains no non-null satellite.
        if (Almanac is not FileAlmanac almanac || !almanac.Satellites.Any(n => n != null))
        {
            return false;
        }

        return FileAlmanac.Save(s, almanac);
    }
}
