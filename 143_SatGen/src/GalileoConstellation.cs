/*
 * Builds Galileo signal sample chunks for one satellite at a time, using an almanac of type
 * NavicAlmanac2 that LoadAlmanac parses from an XML stream and advances to the simulation time.
 * Almanac must hold a NavicAlmanac2, as LoadAlmanac sets it, before GenerateSignal runs, or
 * GenerateSignal throws. SumSignalCodeLengths checks a set of requested signal types against a
 * sample budget. GenerateSignal picks a payload source and a code modulator for each signal type,
 * then pairs the generator's bits with the satellite's sample offset. Both methods handle the same
 * six signal types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.GAL;
using Melmevo.Gnss.SatGen;

internal sealed class GalileoConstellation : Constellation
{
    /// <summary>
    /// Fixes the constellation type to Galileo and passes ReferenceDatum to the base constructor.
    /// </summary>
    public GalileoConstellation() : base(ConstellationType.Galileo, ReferenceDatum)
    {
    }
    /// <summary>
    /// KeplerSatellite4.GeodeticDatum returns this same datum, so the satellites' orbit math and
    /// the constellation work in one frame.
    /// </summary>
    internal static Datum ReferenceDatum => Datum.GTRF;
    private protected override void SumSignalCodeLengths(IEnumerable<SignalType> signalTypes)
    {
        //Codes Lengths
        int codeLengths = 0;
        // ExpandToIndividualTypes turns the requested types into single signal types, and each one
        // adds the length of its code for satellite id 1 only.
        foreach (SignalType signalType in Melmevo.Gnss.SatGen.Signal.ExpandToIndividualTypes(signalTypes))
        {
            // Types outside the six Galileo cases add 0, so they never push the total over the
            // limit here; GenerateSignal rejects them later.
            codeLengths += signalType switch
            {
                SignalType.GalE1B => CodeE1BC.GetCompositeCode(1).Length,
                SignalType.GalE5AI => CodeE5aI.GetCode(1).Length,
                SignalType.GalE5AQ => CodeE5aQ.GetCode(1).Length,
                SignalType.GalE5BI => CodeE5bI.GetCode(1).Length,
                SignalType.GalE5BQ => CodeE5bQ.GetCode(1).Length,
                SignalType.GalE6BC => CodeE6BC.GetCompositeCode(1).Length,
                _ => 0
            };
        }

        // Example: requesting E1B and E5aI sums those two code lengths; a total of exactly 4095
        // passes, while 4096 or more throws.
        if (codeLengths > 4095)
            throw new InvalidOperationException($"{ConstellationType} signal types, the total of the code length plus the other minimum data is greater then 4095 samples.");
    }
    private protected sealed override SignedByteChunk GenerateSignal(PinnedBufferCache bufferCache, Melmevo.Gnss.SatGen.Signal signal, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> receiverSimulationTime, SimulationParams simulationParams)
    {
        // A null Almanac and an almanac of another type both give null here and lead to the same
        // exception.
        NavicAlmanac2 almanac = Almanac as NavicAlmanac2;
        if (almanac is null)
            throw new InvalidOperationException($"{nameof(Almanac)} is not initialised");

        var signalType = signal.SignalType;
        Satellite satellite = context.Satellite;
        int indexInConstellation = context.IndexInConstellation;

        Range<GnssTime, GnssTimeSpan> satelliteSignalsEmittedTime;
        // Returns the sample offset that the final chunk carries and fills
        // satelliteSignalsEmittedTime, whose width sets periodSeconds and whose start gives the
        // Galileo second of week passed to every modulator.
        int offsetSamples = CalculateOffsetSamples(signal, in indexInConstellation, context, in receiverSimulationTime, out satelliteSignalsEmittedTime);
        double periodSeconds = satelliteSignalsEmittedTime.Width.Seconds;

        SignalGeneratorBase generator;
        switch (signalType)
        {
            // E1B takes its payload from BitPatternSignal, uses the composite code for the
            // satellite's id, and uses a secondary code E1Co that takes no id and so is the same
            // for every satellite.
            case SignalType.GalE1B:
                {
                    ReadOnlyMemory<byte> data = new BitPatternSignal(satellite, almanac, in satelliteSignalsEmittedTime, simulationParams).GetPayloadMemory();

                    generator = new CompositeCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE1BC.GetCompositeCode(satellite.Id), CodeE1Co.Code,
                        in periodSeconds, satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble,
                        receiverSimulationTime.Start);
                    break;
                }

            // E6BC differs from E1B in its payload source, AlmanacSignal, and in using a secondary
            // code chosen by satellite id.
            case SignalType.GalE6BC:
                {
                    ReadOnlyMemory<byte> data = new AlmanacSignal(satellite, almanac, in satelliteSignalsEmittedTime, simulationParams).GetPayloadMemory();

                    generator = new CompositeCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE6BC.GetCompositeCode(satellite.Id), CodeE6Co.GetCode(satellite.Id),
                        in periodSeconds, satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble,
                        receiverSimulationTime.Start);
                    break;
                }

            // E5aI passes each code together with its negated form, for both the primary code and
            // the secondary code; the secondary code takes no id.
            case SignalType.GalE5AI:
                {
                    ReadOnlyMemory<byte>? data = new GalileoNavicSignal(satellite, almanac, in satelliteSignalsEmittedTime, simulationParams).GetPayloadMemory();

                    generator = new NegatedCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE5aI.GetCode(satellite.Id), CodeE5aI.GetNegatedCode(satellite.Id), CodeE5aIo.Code, CodeE5aIo.NegatedCode, in periodSeconds,
                        satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble, receiverSimulationTime.Start, StateFlag.None);
                    break;
                }

            case SignalType.GalE5BI:
                {
                    // Same pattern as E5aI, but with SimpleSignal as the payload source and the
                    // E5b codes.
                    ReadOnlyMemory<byte>? data = new SimpleSignal(satellite, almanac, in satelliteSignalsEmittedTime, simulationParams).GetPayloadMemory();

                    generator = new NegatedCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE5bI.GetCode(satellite.Id), CodeE5bI.GetNegatedCode(satellite.Id), CodeE5bIo.Code, CodeE5bIo.NegatedCode, in periodSeconds,
                        satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble, receiverSimulationTime.Start, StateFlag.None);
                    break;
                }

            case SignalType.GalE5AQ:
                {
                    ReadOnlyMemory<byte>? data = null;

                    generator = new NegatedCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE5aQ.GetCode(satellite.Id), CodeE5aQ.GetNegatedCode(satellite.Id), CodeE5aQo.GetCode(satellite.Id), CodeE5aQo.GetNegatedCode(satellite.Id), in periodSeconds,
                        satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble, receiverSimulationTime.Start,
                        StateFlag.None);
                    break;
                }

            case SignalType.GalE5BQ:
                {
                    ReadOnlyMemory<byte>? data = null;

                    generator = new NegatedCodeModulator(bufferCache, signal, in data, in indexInConstellation,
                        CodeE5bQ.GetCode(satellite.Id), CodeE5bQ.GetNegatedCode(satellite.Id), CodeE5bQo.GetCode(satellite.Id), CodeE5bQo.GetNegatedCode(satellite.Id), in periodSeconds,
                        satelliteSignalsEmittedTime.Start.GalileoNavicSecondOfWeekDouble, receiverSimulationTime.Start,
                        StateFlag.None);
                    break;
                }

            default:
                // Any type outside the six cases ends here, including types that
                // SumSignalCodeLengths counted as 0.
                throw new NotSupportedException($"Signal type '{signalType}' is not supported.");
        }

        // Pairs the bits from the chosen generator with offsetSamples from CalculateOffsetSamples.
        return new SignedByteChunk(generator.GetBits(), offsetSamples);
    }
    public sealed override bool LoadAlmanac(Stream inputStream, in GnssTime currentSimulationTime, Constellation[] constellations = null)
    {
        // Almanac is replaced even when the parsed almanac has no satellites, so a load that
        // returns false still overwrites the previous almanac.
        Almanac = NavicAlmanac2.ParseXmlAlmanac(inputStream, in currentSimulationTime);
        if (Almanac.Satellites.Any())
        {
            // Only a non-empty almanac is advanced to currentSimulationTime; the return value
            // tells the caller whether any satellite was found.
            Almanac.UpdateAlmanacForTime(in currentSimulationTime);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// The smaller of two values looked up from IntConstants, computed once when the type is first
    /// used.
    /// </summary>
    internal static readonly int DefaultSignalLimit = Math.Min(IntConstants.GetInt(86), IntConstants.GetInt(0));
}
