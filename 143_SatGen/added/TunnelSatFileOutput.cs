using System;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Writes the simulation to a file that a TunnelSat plays: the merged stream that the live TunnelSatOutput
    /// sends, written to the file instead. Which signals a TunnelSat stream carries is not in the tree, so its
    /// channel plan has no channels and CreateSignal says so (as TunnelSatOutput).
    /// </summary>
    public sealed class TunnelSatFileOutput : FileOutput
    {
        public TunnelSatFileOutput(string filePath)
            : base(filePath, new ChannelPlan(Array.Empty<Channel>(), 0))
        {
        }

        /// <inheritdoc/>
        internal override bool HasPendingData(SatelliteSimulator simulator)
        {
            simulator.State = CompressionLevel.Channel0;
            ReadOnlyMemory<byte> data = MergeSegments(simulator);
            bool result = WriteBytes(in data);
            simulator.State = CompressionLevel.Done;
            return result;
        }

        internal override SampleWriterBase CreateSignal(in Memory<byte> buffer, Channel channel, in double value)
            => throw new NotSupportedException("The signals a TunnelSat stream carries are not in the tree.");
    }
}
