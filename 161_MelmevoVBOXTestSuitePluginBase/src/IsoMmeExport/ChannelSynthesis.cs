using System;

namespace Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport
{
    /// <summary>
    /// Small synthesis helpers used to fill ISO/MME channels when a test has no real
    /// source data.
    /// </summary>
    public static class ChannelSynthesis
    {
        /// <summary>
        /// Builds a single-sample event vector aligned to a run's sample timeline.
        /// Returns an all-zero array when the event time is missing or the timeline is empty;
        /// an event time outside the timeline is clamped to its first or last sample.
        /// </summary>
        public static double[] BuildEventChannel(int points, int dataRateHz, double? eventTimeSeconds)
        {
            double[] values = new double[points];
            if (!eventTimeSeconds.HasValue || points <= 0 || dataRateHz <= 0)
            {
                return values;
            }

            // Seconds are converted to a sample index and rounded to the nearest sample, e.g.
            // 2.346 s at 100 Hz gives 234.6, which rounds to index 235.
            int index = (int)Math.Round(eventTimeSeconds.Value * dataRateHz);
            // Clamping puts an out-of-range event on the first or last sample, so the result
            // always holds exactly one 1.0 when it is not all zero.
            if (index < 0)
            {
                index = 0;
            }

            if (index >= points)
            {
                index = points - 1;
            }

            values[index] = 1.0;
            return values;
        }
    }
}
