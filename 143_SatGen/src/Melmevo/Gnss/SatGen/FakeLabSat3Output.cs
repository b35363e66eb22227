using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    public sealed class FakeLabSat3Output : LabSat3Output
    {
        public FakeLabSat3Output(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization) : base(string.Empty, signalTypes, desiredQuantization)
        {
        }

        internal override bool HasPendingData(SatelliteSimulator source)
        {
            source.State = CompressionLevel.Writing;

            this.MergeSegments(source);

            source.State = CompressionLevel.Idle;
            return true;
        }
    }
}
