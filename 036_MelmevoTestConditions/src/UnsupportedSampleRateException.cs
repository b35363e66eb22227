/*
 * An exception for sample-rate problems that can carry the actual and required rates in hertz;
 * only the three-argument constructor sets them, so the other constructors leave both at zero.
 */
using System;

namespace Melmevo.TestConditions
{
    public class UnsupportedSampleRateException : Exception
    {
        public UnsupportedSampleRateException()
        {
        }

        public UnsupportedSampleRateException(string message)
            : base(message)
        {
        }

        public UnsupportedSampleRateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message goes to the base unchanged and is not built from the two rates.
        /// </summary>
        public UnsupportedSampleRateException(double actualSampleRateHz, double requiredSampleRateHz, string message)
            : base(message)
        {
            ActualSampleRateHz = actualSampleRateHz;
            RequiredSampleRateHz = requiredSampleRateHz;
        }

        public double ActualSampleRateHz { get; }

        public double RequiredSampleRateHz { get; }
    }
}
