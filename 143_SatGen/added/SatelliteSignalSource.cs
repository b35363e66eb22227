using System;
using System.Diagnostics;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

/// <summary>
/// The base of the navigation message builders: the satellite whose message is built, the constellation's
/// almanac, the range of time the message covers and the simulation's parameters. A builder gives the
/// number of samples per message bit and the bit length, and builds the message bits (one byte per bit).
/// </summary>
internal abstract class SatelliteSignalSource
{
    private readonly Satellite satellite;
    private readonly Almanac almanac;
    private readonly Range<GnssTime, GnssTimeSpan> validRange;
    private readonly SimulationParams simulationParams;

    private protected SatelliteSignalSource(Satellite satellite, Almanac almanac, in Range<GnssTime, GnssTimeSpan> validRange, SimulationParams simulationParams)
    {
        this.satellite = satellite;
        this.almanac = almanac;
        this.validRange = validRange;
        this.simulationParams = simulationParams;
    }

    /// <summary>A run of zero bits that the builders copy their reserved and idle fields from.</summary>
    internal static readonly byte[] EmptyCodeBuffer = new byte[1024];

    /// <summary>The number of samples that one message bit spans.</summary>
    private protected abstract int SampleCount { get; }

    /// <summary>The length of one message bit.</summary>
    private protected abstract GnssTimeSpan SampleInterval { get; }

    /// <summary>Builds the message bits (one byte per bit) for the range.</summary>
    internal abstract ReadOnlyMemory<byte> GetPayloadMemory();

    private protected Satellite Satellite
    {
        [DebuggerStepThrough]
        get => satellite;
    }

    private protected Almanac Almanac
    {
        [DebuggerStepThrough]
        get => almanac;
    }

    private protected Range<GnssTime, GnssTimeSpan> ValidRange
    {
        [DebuggerStepThrough]
        get => validRange;
    }

    private protected SimulationParams SimulationParams
    {
        [DebuggerStepThrough]
        get => simulationParams;
    }

    /// <summary>The satellite's index in its constellation.</summary>
    private protected int SatelliteIndex => satellite.Index;

    /// <summary>The satellite's id.</summary>
    private protected int SatelliteId => satellite.Id;

    /// <summary>The leap seconds that the message's UTC times are given with.</summary>
    private protected LeapSeconds LeapSeconds => LeapSeconds.Default;
}
