namespace Melmevo.Charts
{
    /// <summary>
    /// Specifies the time difference between any two consecutive points.
    /// </summary>
    public enum DataQuality
    {
        /// <summary>
        /// Arbitrary <see cref="IDataPoint.X"/> values. If points do not have a known structure, this optimization flag produces correct result, although sub-optimally implemented.
        /// </summary>
        Arbitrary,

        /// <summary>
        /// Points are ordered by the <see cref="IDataPoint.X"/> value. Equivalent to Arbitrary, but allows for fast path optimizations when removing invalid points.
        /// </summary>
        Monotonic,

        /// <summary>
        /// Constant but not always known sampling rate - Data products derived from Channels or DB3. Points are ordered by the <see cref="IDataPoint.X"/> value, and
        /// have constant X increment per sample. However, sampling rate is not always well-known to end user, or not given at all. Allows for optimized implementations.
        /// </summary>
        FixedRateWithGaps,

        /// <summary>
        /// Fixed rate data, and the rate is well known by the developer. Recordings are done with constant sample rate. Allows for best possible graph performance.
        /// </summary>
        FixedRate,

        /// <summary>
        /// How the graph area's series were produced and how far their points can be trusted.
        /// </summary>
        Good,
        Perfect,
        PerfectWithFrequentExtremePeaks,
        LowQuality,
        Smoothed,
        Calculated,
        Floored,
        Ceiled,
        Vbox,
        AdjustedVbox,
        Waveform,
        AdjustedWaveform
    }
}
