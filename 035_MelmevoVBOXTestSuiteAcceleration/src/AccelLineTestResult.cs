/*
 * Exposes one line of an acceleration run's results as six columns, numbered 1 to 6 through
 * ResultColumn attributes, with localisable headers taken from the plugin base resources. Each
 * property only forwards a value inherited from TestRunLineResultBase: first the time, speed and
 * distance at the line, then the three nullable values between lines.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class AccelLineTestResult : TestRunLineResultBase
    {
        #region Public Properties

        [ResultColumn(1), LocalizableDescription("Time", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public TimeAlwaysInSeconds Time
        {
            get { { return this.TimeAtLine; } }
        }

        [ResultColumn(2), LocalizableDescription("Speed", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public SpeedKilometresPerHour Speed
        {
            get { { return this.SpeedAtLine; } }
        }

        [ResultColumn(3), LocalizableDescription("Distance", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public DistanceMetres Distance
        {
            get { { return this.DistanceAtLine; } }
        }

        /// <summary>
        /// The three between-lines columns are nullable and pass on whatever TimeDelta, SpeedDelta
        /// and DistanceDelta hold in the base class, null included.
        /// </summary>
        [ResultColumn(4), LocalizableDescription("TimeBetweenLines", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public TimeAlwaysInSeconds? TimeBetweenLines
        {
            get { { return this.TimeDelta; } }
        }

        [ResultColumn(5), LocalizableDescription("SpeedBetweenLines", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public SpeedKilometresPerHour? SpeedBetweenLines
        {
            get { { return this.SpeedDelta; } }
        }

        [ResultColumn(6), LocalizableDescription("DistanceBetweenLines", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        public DistanceMetres? DistanceBetweenLines
        {
            get { { return this.DistanceDelta; } }
        }

        #endregion //Public Properties
    }
}
