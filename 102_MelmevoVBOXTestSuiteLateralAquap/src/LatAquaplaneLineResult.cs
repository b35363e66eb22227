using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    /// <summary>
    /// Results for a individual line
    /// </summary>
    public class LatAquaplaneLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// Gets the time.
        /// </summary>
        [LocalizableDescription("Time", typeof(Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time
        {
            // Each property exposes a base-class value under its own column title; the
            // ResultColumn numbers set the column order from 1 to 6.
            get
            {
                return TimeAtLine;
            }
        }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        [LocalizableDescription("Speed", typeof(Resources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour Speed
        {
            get
            {
                return SpeedAtLine;
            }
        }

        /// <summary>
        /// Gets the distance.
        /// </summary>
        [LocalizableDescription("Distance", typeof(Resources))]
        [ResultColumn(3)]
        public DistanceMetres Distance
        {
            get
            {
                return DistanceAtLine;
            }
        }

        /// <summary>
        /// Gets the time between lines.
        /// </summary>
        [LocalizableDescription("TimeBetweenLines", typeof(Resources))]
        [ResultColumn(4)]
        public TimeAlwaysInSeconds? TimeBetweenLines
        {
            // The three "between lines" values are nullable; null is passed through unchanged from
            // the base class.
            get
            {
                return TimeDelta;
            }
        }

        /// <summary>
        /// Gets the speed between lines.
        /// </summary>
        [LocalizableDescription("SpeedBetweenLines", typeof(Resources))]
        [ResultColumn(5)]
        public SpeedKilometresPerHour? SpeedBetweenLines
        {
            get
            {
                return SpeedDelta;
            }
        }

        /// <summary>
        /// Gets the distance between lines.
        /// </summary>
        [LocalizableDescription("DistanceBetweenLines", typeof(Resources))]
        [ResultColumn(6)]
        public DistanceMetres? DistanceBetweenLines
        {
            get
            {
                return DistanceDelta;
            }
        }
    }
}
