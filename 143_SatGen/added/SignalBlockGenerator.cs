using System;
using Melmevo.Gnss.SatGen;

/// <summary>
/// Generates one channel's block of samples from the satellites' track data with the given kernel. The
/// level (ReadValue/SetValue) is the channel's level, which the simulator reads and sets per channel.
/// The synthesis of the samples (the satellites' code chips, mixed onto their carriers) is not in the tree
/// and can't be worked out from the callers: GetBuffer says so.
/// </summary>
internal sealed class SignalBlockGenerator<TKernel> : GeneratorBase where TKernel : struct, ISplineKernel<TKernel>
{
    private readonly PinnedBufferCache bufferCache;
    private readonly SimulationParams simulationParams;
    private double level;

    internal SignalBlockGenerator(in PooledBuffer<byte> seed, PinnedBufferCache bufferCache, SatelliteTrackData trackData, SimulationParams simulationParams)
        : base(in seed, trackData)
    {
        this.bufferCache = bufferCache;
        this.simulationParams = simulationParams;
    }

    public override PooledBuffer<byte> GetBuffer()
        => throw new InvalidOperationException($"The sample synthesis of {nameof(SignalBlockGenerator<TKernel>)} (channel {Context.Channel.Index}) is not in the tree.");

    public override double ReadValue() => level;

    public override void SetValue(double value) => level = value;
}
