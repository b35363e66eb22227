using System;
using System.Collections.ObjectModel;
using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// One line of a test (its start, its end or a line crossed in between): the time, distance and speed
    /// there, and how much each changed since the line before.
    /// </summary>
    public partial struct LineResult : ILineResult
    {
        private const double SecondsPerDay = 86400d;

        /// <param name="utcTime">UTC time at the line, including any day count.</param>
        /// <param name="pace">UTC time at the line before; null when there is none.</param>
        /// <param name="duration">UTC time at the start of the test.</param>
        /// <param name="distance">Distance travelled from the start of the test, metres.</param>
        /// <param name="elevation">Distance at the line before; null when there is none.</param>
        /// <param name="lineSpeed">Speed at the line, km/h.</param>
        /// <param name="xtd">Speed at the line before; null when there is none.</param>
        /// <param name="map">Description of the line.</param>
        /// <param name="channels">Values of the required channels at the line.</param>
        /// <param name="initialDelayMs">Time of the test not counted between the lines.</param>
        public LineResult(double utcTime, double? pace, double duration, double distance, double? elevation, double lineSpeed, double? xtd, string map, Collection<MelmevoChannelResult> channels = null, double initialDelayMs = 0)
        {
            UtcTimeIncludingDayCount = utcTime;
            TimeBetweenTestLines = pace.HasValue ? utcTime - pace.Value : 0d;
            TestStartTime = duration;
            TimeNotIncluded = initialDelayMs;
            DistanceTravelled = distance;
            DistanceBetweenLines = elevation.HasValue ? distance - elevation.Value : 0d;
            SpeedKmh = lineSpeed;
            SpeedKmhBetweenLines = xtd.HasValue ? lineSpeed - xtd.Value : 0d;
            Description = map;
            RequiredChannels = new ReadOnlyCollection<MelmevoChannelResult>(channels ?? new Collection<MelmevoChannelResult>());
        }

        public LineResult(LineResult line)
        {
            this = line;
        }

        public string Description { get; }

        public TimeSeconds UtcTimeIncludingDayCount { get; }

        /// <summary>Time of day at the line: the day count taken off.</summary>
        public TimeSeconds UtcTime => ((double)UtcTimeIncludingDayCount % SecondsPerDay + SecondsPerDay) % SecondsPerDay;

        public TimeSeconds TimeBetweenTestLines { get; }

        /// <summary>Time from the start of the test to this line, less the time not counted.</summary>
        public TimeSeconds TestTime => (double)UtcTimeIncludingDayCount - TestStartTime - TimeNotIncluded;

        public SpeedKilometresPerHour SpeedKmh { get; }

        public SpeedKilometresPerHour SpeedKmhBetweenLines { get; }

        public DistanceMetres DistanceTravelled { get; }

        public DistanceMetres DistanceBetweenLines { get; }

        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels { get; }

        private double TestStartTime { get; }

        private double TimeNotIncluded { get; }
    }
}
