/*
 * Holds the signal generators of one simulation time range, kept sorted by channel index, and
 * sends per-channel level reads, level writes and sample-buffer lookups to the first generator
 * whose channel index matches. Prepare moves State from Initialising to Running. On the way it can
 * refill every generator's buffer in parallel, then passes each signal segment's code and phase
 * pointers, and the range start, to the shared buffer cache. The static ComputeLatencies picks a
 * pair of time spans from the output type, its latency mode and the processor cores available per
 * signal. Dispose disposes the generators once and empties the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

/// <summary>SatGen simulation class.</summary>
internal sealed class SatelliteSimulator : IDisposable
{
    /// <summary>
    /// Cache used by Prepare to release pinned handles and the start time; AddGenerator passes its
    /// own cache argument to each new generator instead.
    /// </summary>
    readonly PinnedBufferCache bufferCache;
    /// <summary>Gets the time range of the simulation.</summary>
    public Range<GnssTime, GnssTimeSpan> TimeRange { get => timeRange; }
    readonly Range<GnssTime, GnssTimeSpan> timeRange;

    /// <summary>Gets / sets the status of the simulation.</summary>
    public CompressionLevel State { get => state; set => state = value; }

    GeneratorBase[] generators;

    /// <summary>
    /// Volatile so a thread polling State sees the latest value without locking.
    /// </summary>
    volatile CompressionLevel state;

    readonly SingleCallGuard disposeGuard = new();

    internal GeneratorBase[] Generators => generators;

    public SatelliteSimulator(PinnedBufferCache bufferCache, Range<GnssTime, GnssTimeSpan> simulationTime)
    {
        this.bufferCache = bufferCache;
        timeRange = simulationTime;
        // Starts empty so Append and the channel lookups work before any generator is added.
        generators = [];
        state = CompressionLevel.SatGen_Status_Idle;
    }

    /// <summary>Adds a signal generator to the simulation, ordered by channel index.</summary>
    public void AddGenerator(PinnedBufferCache bufferCache, in PooledBuffer<byte> seed, SatelliteTrackData trackData, SimulationParams simulationParams)
    {
        // Simulation.bsd selects the kernel: FusedSplineKernel when true, DoubleSplineKernel
        // otherwise.
        var generator = Simulation.bsd ? (GeneratorBase)new SignalBlockGenerator<FusedSplineKernel>(in seed, bufferCache, trackData, simulationParams)
                                       : new SignalBlockGenerator<DoubleSplineKernel>(in seed, bufferCache, trackData, simulationParams);
        // Rebuilds and re-sorts the whole array on each call; OrderBy is stable, so generators
        // sharing a channel index keep insertion order and lookups return the earliest added.
        generators = generators.Append(generator).OrderBy(x => x.Context.Channel.Index).ToArray();
    }

    /// <summary>Gets the level of a channel.</summary>
    public double GetChannelLevel(Channel channel)
    {
        // Yields NaN when no generator serves the channel.
        var generator = generators.FirstOrDefault(x => x.Context.Channel.Index == channel.Index);
        return generator?.ReadValue() ?? double.NaN;
    }

    /// <summary>Sets the level of a channel.</summary>
    public void SetChannelLevel(Channel channel, double dopplerHz)
    {
        var generator = generators.FirstOrDefault(x => x.Context.Channel.Index == channel.Index);
        // A channel with no generator is ignored without error.
        generator?.SetValue(dopplerHz);
    }

    /// <summary>
    /// Gets the sample buffer of a channel. <see langword="null"/> if no generator serves the channel.
    /// </summary>
    public PooledBuffer<byte>? GetChannelSample(Channel channel) => generators.FirstOrDefault(x => x.Context.Channel.Index == channel.Index)?.Buffer;

    /// <summary>Prepares the output buffers and the start time of the simulation.</summary>
    public unsafe void Prepare(in bool resetOutput)
    {
        State = CompressionLevel.SatGen_Status_Initialising;

        if (resetOutput)
        {
            // Forces one parallel worker per generator so all buffers are fetched at the same
            // time.
            foreach (var generator in generators.AsParallel().WithDegreeOfParallelism(generators.Length).WithExecutionMode(ParallelExecutionMode.ForceParallelism))
                generator.GetBuffer();
        }

        var segmentPointersList = new List<nint>();
        // Flattens every generator's SignalMap values, each a sequence of segments, into one
        // stream.
        foreach (var segmentPointer in generators.SelectMany(x => x.Context.SignalMap.Values.SelectMany(y => y)))
        {
            // Adds two entries per segment, code then phase: three segments give six pointers.
            segmentPointersList.Add((nint)segmentPointer.CodePointer);
            segmentPointersList.Add((nint)segmentPointer.PhasePointer);
        }
        bufferCache.ReleasePinnedHandles(segmentPointersList);

        var output = bufferCache;
        output.ReleaseTime(timeRange.Start);

        // Running is set only after both releases return; an exception leaves State at
        // Initialising.
        State = CompressionLevel.SatGen_Status_Running;
    }

    /// <summary>Determine the simulation time required according to a receiver model and a number of constellations.</summary>
    internal static (GnssTimeSpan TrdInitTimeSpan, GnssTimeSpan SimulationMarginBeforeStartSimulation) ComputeLatencies(
        IEnumerable<SignalType> isUsed,
        Output output)
    {
        // The live branch needs both a live output and a channel plan; otherwise the core-count
        // rules below apply.
        if (output is ILiveOutput liveOutput && output.ChannelPlan is not null)
        {
            // Special cases first
            if (output is LabSat4RTOutput or LegacyRtOutput)
            {
                var latency = GnssTimeSpan.FromMilliSeconds(80);
                return (latency, latency);
            }

            if (output is LabSat2RTOutput or FakeLabSat2RTOutput)
            {
                var channels = output.ChannelPlan.Channels.Count(x => x is not null);
                // Either ten used channels or a ten-bit maximum quantization selects the 48 ms
                // margin.
                if (channels == 10 || (int)output.ChannelPlan.MaxQuantization == 10)
                {
                    var simulationMarginBeforeStartSimulation = GnssTimeSpan.FromMilliSeconds(0x30);
                    return liveOutput.DesiredLatencyMode switch
                    {
                        OutputLatencyMode.USB => (GnssTimeSpan.FromMilliSeconds(48), simulationMarginBeforeStartSimulation),
                        OutputLatencyMode.Serial => (GnssTimeSpan.FromMilliSeconds(11), simulationMarginBeforeStartSimulation),
                        _ => (GnssTimeSpan.OneSecond, simulationMarginBeforeStartSimulation),
                    };
                }

                var simulationMarginBeforeStartSimulation2 = GnssTimeSpan.FromMilliSeconds(79);
                return liveOutput.DesiredLatencyMode switch
                {
                    OutputLatencyMode.USB => (GnssTimeSpan.FromMilliSeconds(79), simulationMarginBeforeStartSimulation2),
                    OutputLatencyMode.Serial => (GnssTimeSpan.FromMilliSeconds(80), simulationMarginBeforeStartSimulation2),
                    _ => (GnssTimeSpan.OneSecond, simulationMarginBeforeStartSimulation2),
                };
            }

            if (output is TunnelSatOutput)
                return (GnssTimeSpan.FromSeconds(1), GnssTimeSpan.FromSeconds(1));

            // SatGen
            var simulationMarginBeforeStartSimulation3 = GnssTimeSpan.FromMilliSeconds(48);
            return liveOutput.DesiredLatencyMode switch
            {
                OutputLatencyMode.USB => (GnssTimeSpan.FromMilliSeconds(48), simulationMarginBeforeStartSimulation3),
                OutputLatencyMode.Serial => (GnssTimeSpan.FromMilliSeconds(11), simulationMarginBeforeStartSimulation3),
                _ => (GnssTimeSpan.OneSecond, simulationMarginBeforeStartSimulation3),
            };
        }

        var coreCount = Environment.ProcessorCount;
        var signalCount = isUsed.Count();
        // Integer division, so 16 cores and 3 signals give 5, which is below 8 and returns 80 ms;
        // an empty isUsed makes this throw DivideByZeroException.
        var coreCountPerSignal = coreCount / signalCount;

        if (output is LabSat4Output)
        {
            // LabSat4 differs from other outputs only in its upper threshold, 44 instead of 40.
            var simulationMarginBeforeStartSimulation4 = GnssTimeSpan.FromMilliSeconds(0x50);
            if (coreCountPerSignal < 8)
                return (GnssTimeSpan.FromMilliSeconds(80), simulationMarginBeforeStartSimulation4);
            // With 84 cores and 2 signals the ratio is 42: LabSat4 returns 1 s here, while other
            // outputs return 10 s.
            if (coreCountPerSignal < 44)
                return (GnssTimeSpan.FromSeconds(1), simulationMarginBeforeStartSimulation4);
            return (GnssTimeSpan.FromSeconds(10), simulationMarginBeforeStartSimulation4);

        }
        else
        {
            var simulationMarginBeforeStartSimulation5 = GnssTimeSpan.FromMilliSeconds(0x50);
            if (coreCountPerSignal < 8)
                return (GnssTimeSpan.FromMilliSeconds(80), simulationMarginBeforeStartSimulation5);
            if (coreCountPerSignal < 40)
                return (GnssTimeSpan.FromSeconds(1), simulationMarginBeforeStartSimulation5);
            return (GnssTimeSpan.FromSeconds(10), simulationMarginBeforeStartSimulation5);
        }
    }

    public bool IsDisposed => disposeGuard.AlreadyCalled;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
        // The guard makes a second Dispose call a no-op.
        if (disposeGuard.CheckAlreadyCalled())
            return;

        if (disposing)
        {
            foreach (var generator in generators)
                generator.Dispose();
            
            // Emptied so lookups after disposal find nothing and return NaN or null.
            generators = [];
        }
    }
}
