using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Provides a fake LabSat2 RT output.
/// Does not send the data anywhere.
/// </summary>
public sealed class FakeLabSat2Output : LabSat2Output
{
    /// <summary>Initializes a new instance of the <see cref="FakeLabSat2Output"/> class.</summary>
    public FakeLabSat2Output(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization)
        : base(string.Empty, signalTypes, desiredQuantization)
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
