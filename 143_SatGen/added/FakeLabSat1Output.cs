namespace Melmevo.Gnss.SatGen;

/// <summary>
/// A LabSat 1 output without a device or file (as FakeLabSat2Output): it takes the simulation's data and
/// writes it nowhere.
/// </summary>
public sealed class FakeLabSat1Output : LabSat2Output
{
    public FakeLabSat1Output()
        : base(string.Empty, LabSat1Output.LabSat1Signals, Quantization.OneBit)
    {
    }

    /// <inheritdoc/>
    internal override bool HasPendingData(SatelliteSimulator simulator)
    {
        simulator.State = CompressionLevel.Channel0;
        _ = MergeSegments(simulator);
        simulator.State = CompressionLevel.Done;

        return true;
    }
}
