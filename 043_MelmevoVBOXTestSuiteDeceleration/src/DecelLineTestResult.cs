/*
 * Shows one line-crossing row of a deceleration run as six report columns by handing on values
 * that the inherited TestRunLineResultBase already holds. The first three give time, speed and
 * distance at the line, and the last three give the differences between lines. Every property is
 * read-only and only returns a base member, so nothing here computes or caches a value. Header
 * text comes from the shared plugin resources.
 */
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using PluginCommonResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class DecelLineTestResult : TestRunLineResultBase
    {
        /// <summary>
        /// The six properties carry ResultColumn numbers 1 through 6, in the same order as they are
        /// declared.
        /// </summary>
        [ResultColumn(1D)]
        [LocalizableDescription("Time", typeof(PluginCommonResources))]
        public DataSource.TimeAlwaysInSeconds Time
        {
            get
            {
                return this.TimeAtLine;
            }
        }

        [ResultColumn(2D)]
        [LocalizableDescription("Speed", typeof(PluginCommonResources))]
        public DataSource.SpeedKilometresPerHour Speed
        {
            get
            {
                return this.SpeedAtLine;
            }
        }

        [ResultColumn(3D)]
        [LocalizableDescription("Distance", typeof(PluginCommonResources))]
        public DataSource.DistanceMetres Distance
        {
            get
            {
                return this.DistanceAtLine;
            }
        }

        /// <summary>
        /// The between-line values are nullable, unlike the at-line values, so a row can have no
        /// difference to show and readers must allow for null.
        /// </summary>
        [ResultColumn(4D)]
        [LocalizableDescription("TimeBetweenLines", typeof(PluginCommonResources))]
        public DataSource.TimeAlwaysInSeconds? TimeBetweenLines
        {
            get
            {
                return this.TimeDelta;
            }
        }

        [ResultColumn(5D)]
        [LocalizableDescription("SpeedBetweenLines", typeof(PluginCommonResources))]
        public DataSource.SpeedKilometresPerHour? SpeedBetweenLines
        {
            get
            {
                return this.SpeedDelta;
            }
        }

        [ResultColumn(6D)]
        [LocalizableDescription("DistanceBetweenLines", typeof(PluginCommonResources))]
        public DataSource.DistanceMetres? DistanceBetweenLines
        {
            get
            {
                return this.DistanceDelta;
            }
        }
    }
}
