/*
 * Turns the base class's per-line timing, speed and distance values into six result columns,
 * tagged ResultColumn 1 to 6 with localized descriptions. The first three pass through the values
 * at the line. The last three pass through the base deltas between lines.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    public class ParkAssistLineResult: TestRunLineResultBase
    {
        [LocalizableDescription("Time", typeof(Resources)), ResultColumn(1)]
        public TimeAlwaysInSeconds Time => TimeAtLine;

        [LocalizableDescription("Speed", typeof(Resources)), ResultColumn(2)]
        public SpeedKilometresPerHour Speed => SpeedAtLine;

        [LocalizableDescription("Distance", typeof(Resources)), ResultColumn(3)]
        public DistanceMetres Distance => DistanceAtLine;

        /// <summary>
        /// These are nullable, so a line without a delta from the base yields null rather than
        /// zero.
        /// </summary>
        [LocalizableDescription("TimeBetweenLines", typeof(Resources)), ResultColumn(4)]
        public TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

        [LocalizableDescription("SpeedBetweenLines", typeof(Resources)), ResultColumn(5)]
        public SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

        [LocalizableDescription("DistanceBetweenLines", typeof(Resources)), ResultColumn(6)]
        public DistanceMetres? DistanceBetweenLines => DistanceDelta;
    }
}
