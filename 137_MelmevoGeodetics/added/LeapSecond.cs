using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A leap second: the UTC date it takes effect, the GPS-UTC offset from that date on, and the step.
    /// </summary>
    public class LeapSecond
    {
        public LeapSecond(DateTime date, int total, int value)
        {
            Date = date;
            Total = total;
            Value = value;
        }

        /// <summary>The UTC date from which the offset applies.</summary>
        public DateTime Date { get; }

        /// <summary>GPS minus UTC in seconds from <see cref="Date"/> on.</summary>
        public int Total { get; }

        /// <summary>The step at <see cref="Date"/> (+1 or -1 second).</summary>
        public int Value { get; }
    }
}
