/*
 * Describes one line result within a run as six result-grid columns, ordered by their ResultColumn
 * index. Each column passes through a value computed by the base class: the time, speed and
 * distance at the line, followed by the between-lines time, speed and distance.
 */
using Melmevo.VBOXTestSuite.ADASGeneralTest.Properties;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// A single result in an iteration
    /// </summary>
    public class ADASLineTestResult : TestRunLineResultBase
    {
        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1)]
        public Melmevo.DataSource.TimeAlwaysInSeconds Time {get { return TimeAtLine; }}

        [LocalizableDescription("Speed", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2)]
        public Melmevo.DataSource.SpeedKilometresPerHour Speed {get { return SpeedAtLine; }}

        [LocalizableDescription("Distance", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(3)]
        public Melmevo.DataSource.DistanceMetres Distance {get { return DistanceAtLine; }}

        /// <summary>
        /// The three between-lines columns are nullable, because the base class's TimeDelta,
        /// SpeedDelta and DistanceDelta can be null.
        /// </summary>
        [LocalizableDescription("TimeBetweenLines", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(4)]
        public Melmevo.DataSource.TimeAlwaysInSeconds? TimeBetweenLines { get { return TimeDelta; }}

        [LocalizableDescription("SpeedBetweenLines", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(5)]
        public Melmevo.DataSource.SpeedKilometresPerHour? SpeedBetweenLines { get { return SpeedDelta; }}

        [LocalizableDescription("DistanceBetweenLines", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(6)]
        public Melmevo.DataSource.DistanceMetres? DistanceBetweenLines { get { return DistanceDelta; }}
    }
}
