namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// How far ahead of the air a live output runs: the simulator picks its start margin from it
    /// (SatelliteSimulator.ComputeLatencies). The RT outputs map their device's latency setting onto it.
    /// </summary>
    public enum OutputLatencyMode
    {
        /// <summary>The device's 0 s latency setting.</summary>
        Latency0s,

        /// <summary>The device's 0.3 s latency setting.</summary>
        Latency0_3s,

        /// <summary>Fed over USB.</summary>
        USB,

        /// <summary>Fed over the serial link.</summary>
        Serial,

        /// <summary>Real-time playback as the simulation runs (the RT outputs' real-time and scheduled modes).</summary>
        RealTime,
    }
}
