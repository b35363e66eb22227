using System;

namespace Melmevo.Core
{
    /// <summary>
    /// Butterworth low-pass filter of a stream of samples: second-order sections (and one first-order
    /// section for an odd order) from the bilinear transform. The first sample sets the filter to a
    /// steady state, so a constant input passes unchanged from the start.
    /// </summary>
    public partial class ButterworthFilter
    {
        // Per section: b0, b1, b2, a1, a2 and the last two inputs and outputs.
        private readonly double[][] sections;
        private bool started;

        /// <param name="sampleRateHz">Samples per second.</param>
        /// <param name="cutoffFrequencyHz">The -3 dB frequency.</param>
        /// <param name="order">Number of poles; 0 passes samples through.</param>
        public ButterworthFilter(double sampleRateHz, double cutoffFrequencyHz, int order)
        {
            double k = Math.Tan(Math.PI * cutoffFrequencyHz / sampleRateHz);
            int pairs = Math.Max(order, 0) / 2;
            sections = new double[pairs + (order > 0 && order % 2 == 1 ? 1 : 0)][];
            for (int i = 0; i < pairs; i++)
            {
                // Pole pair angles from the negative real axis: (2i+1)π/2N for an even order, (i+1)π/N for an odd one.
                double angle = order % 2 == 0 ? Math.PI * (2 * i + 1) / (2.0 * order) : Math.PI * (i + 1) / order;
                double q = 1 / (2 * Math.Cos(angle));
                double norm = 1 / (1 + k / q + k * k);
                double b0 = k * k * norm;
                sections[i] = new[] { b0, 2 * b0, b0, 2 * (k * k - 1) * norm, (1 - k / q + k * k) * norm, 0, 0, 0, 0 };
            }
            if (sections.Length > pairs)
            {
                double norm = 1 / (1 + k);
                sections[pairs] = new[] { k * norm, k * norm, 0, (k - 1) * norm, 0, 0, 0, 0, 0 };
            }
        }

        /// <summary>Filters the next sample.</summary>
        public double GetNextValue(double value)
        {
            foreach (double[] s in sections)
            {
                if (!started)
                {
                    s[5] = s[6] = s[7] = s[8] = value;
                }
                double output = s[0] * value + s[1] * s[5] + s[2] * s[6] - s[3] * s[7] - s[4] * s[8];
                s[6] = s[5];
                s[5] = value;
                s[8] = s[7];
                s[7] = output;
                value = output;
            }
            started = true;
            return value;
        }
    }
}
