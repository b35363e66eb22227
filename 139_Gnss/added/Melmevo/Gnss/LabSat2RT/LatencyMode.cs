namespace Melmevo.Gnss.LabSat2RT
{
    /// <summary>
    /// The LabSat 2 RT's latency setting. The controller knows Normal, Low and UltraLow; the SatGen output names
    /// the two short settings by their latency (0.3 s and 0 s), which are the same values.
    /// </summary>
    public enum LatencyMode
    {
        Normal,
        Low,
        UltraLow,
        Latency0_3s = Low,
        Latency0s = UltraLow,
    }
}
