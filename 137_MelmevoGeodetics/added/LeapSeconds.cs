using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A table of leap seconds (GPS minus UTC) ordered by date.
    /// </summary>
    public class LeapSeconds
    {
        private static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The leap seconds published since the GPS epoch.</summary>
        public static readonly LeapSeconds Default = new LeapSeconds(new[]
        {
            (1981, 7), (1982, 7), (1983, 7), (1985, 7), (1988, 1), (1990, 1), (1991, 1), (1992, 7), (1993, 7),
            (1994, 7), (1996, 1), (1997, 7), (1999, 1), (2006, 1), (2009, 1), (2012, 7), (2015, 7), (2017, 1),
        }.Select((d, i) => new LeapSecond(new DateTime(d.Item1, d.Item2, 1, 0, 0, 0, DateTimeKind.Utc), i + 1, 1)));

        public LeapSeconds(IEnumerable<LeapSecond> leapSeconds)
        {
            List = leapSeconds.OrderBy(l => l.Date).ToList().AsReadOnly();
        }

        public IReadOnlyList<LeapSecond> List { get; }

        /// <summary>The leap second in force at the UTC time (offset 0 before the first one).</summary>
        public LeapSecond GetLeapSecond(DateTime utc)
        {
            LeapSecond result = new LeapSecond(GpsEpoch, 0, 0);
            foreach (LeapSecond leapSecond in List)
            {
                if (leapSecond.Date > utc)
                {
                    break;
                }

                result = leapSecond;
            }

            return result;
        }

        /// <summary>The first leap second after the UTC time; with none announced, one at DateTime.MaxValue that changes nothing.</summary>
        public LeapSecond GetLeapSecondAfter(DateTime utc)
        {
            return List.FirstOrDefault(l => l.Date > utc) ?? new LeapSecond(DateTime.MaxValue.Date, GetLeapSecond(utc).Total, 0);
        }

        /// <summary>GPS minus UTC in seconds at the UTC time.</summary>
        public int GetOffset(DateTime utc) => GetLeapSecond(utc).Total;

        /// <summary>The next date when a leap second may be inserted (1 January or 1 July) after the date.</summary>
        public static DateTime GetNextLeapSecondSlot(DateTime date)
        {
            return date.Month < 7 ? new DateTime(date.Year, 7, 1, 0, 0, 0, date.Kind) : new DateTime(date.Year + 1, 1, 1, 0, 0, 0, date.Kind);
        }
    }
}
