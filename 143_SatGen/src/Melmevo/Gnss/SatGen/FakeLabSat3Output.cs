using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    public sealed class FakeLabSat3Output : LabSat3Output
    {
        public FakeLabSat3Output(IEnumerable<SignalType> signalTypes, Quantization desiredQuantization) : base(string.Empty, signalTypes, desiredQuantization)
        {
        }

        internal override bool WriteBlock(SatelliteSimulator source)
        {
            source.State = CompressionLevel.Writing;

            this.GetSampledData(source);

            source.State = CompressionLevel.Idle;
            return true;
        }
    }
}
