namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The earlier real-time outputs. The simulator gives them the same fixed latency as the LabSat 4 RT
    /// (SatelliteSimulator.ComputeLatencies); no output of this kind is in the tree.
    /// </summary>
    public abstract class LegacyRtOutput : Output
    {
        private protected LegacyRtOutput(ChannelPlan channelPlan) : base(channelPlan)
        {
        }
    }
}
