/*
 * Exposes one line crossing of a run as six result columns, numbered 1.0 to 6.0. The first three
 * are time, speed and distance at the line; the last three are the time, speed and distance
 * deltas. Each property only forwards a value held by TestRunLineResultBase.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    public class LaneChangeLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// The column numbers follow declaration order, so Time is column 1.0 and
        /// DistanceBetweenLines is column 6.0.
        /// </summary>
        [LocalizableDescriptionAttribute("Time", typeof(Resources))]
        [ResultColumnAttribute(1.0)]
        public TimeAlwaysInSeconds Time
        {
            get
            {
                return this.TimeAtLine;
            }
        }

        [LocalizableDescriptionAttribute("Speed", typeof(Resources))]
        [ResultColumnAttribute(2.0)]
        public SpeedKilometresPerHour Speed
        {
            get
            {
                return this.SpeedAtLine;
            }
        }

        [LocalizableDescriptionAttribute("Distance", typeof(Resources))]
        [ResultColumnAttribute(3.0)]
        public DistanceMetres Distance
        {
            get
            {
                return this.DistanceAtLine;
            }
        }
        /// <summary>
        /// The three "between lines" columns are nullable, so a line result may carry no delta
        /// value in them.
        /// </summary>
        [LocalizableDescriptionAttribute("TimeBetweenLines", typeof(Resources))]
        [ResultColumnAttribute(4.0)]
        public TimeAlwaysInSeconds? TimeBetweenLines
        {
            get
            {
                return this.TimeDelta;
            }
        }

        [LocalizableDescriptionAttribute("SpeedBetweenLines", typeof(Resources))]
        [ResultColumnAttribute(5.0)]
        public SpeedKilometresPerHour? SpeedBetweenLines
        {
            get
            {
                return this.SpeedDelta;
            }
        }

        [LocalizableDescriptionAttribute("DistanceBetweenLines", typeof(Resources))]
        [ResultColumnAttribute(6.0)]
        public DistanceMetres? DistanceBetweenLines
        {
            get
            {
                return this.DistanceDelta;
            }
        }
    }
}
