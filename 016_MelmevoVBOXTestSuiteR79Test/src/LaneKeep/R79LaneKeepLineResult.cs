/*
 * Exposes one crossed line's values as six ordered, localised result columns. Columns 1 to 3 are
 * time, speed and distance at the line, and columns 4 to 6 are the differences between lines.
 * Every value is read straight from a base-class property, with no conversion or calculation here.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
    public class R79LaneKeepLineResult : TestRunLineResultBase
    {
        #region Public Properties

        /// <summary>
        /// The ResultColumn numbers set the column order, and the LocalizableDescription names the
        /// resource string used for each heading.
        /// </summary>
        [ResultColumn(1)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.Time), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public TimeAlwaysInSeconds Time => TimeAtLine;

        [ResultColumn(2)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.Speed), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public SpeedKilometresPerHour Speed => SpeedAtLine;

        [ResultColumn(3)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.Distance), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public DistanceMetres Distance => DistanceAtLine;

        /// <summary>
        /// The between-lines columns are declared nullable, so a missing delta can show as an empty
        /// cell rather than as a zero.
        /// </summary>
        [ResultColumn(4)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.TimeBetweenLines), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

        [ResultColumn(5)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.SpeedBetweenLines), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

        [ResultColumn(6)]
        [LocalizableDescription(nameof(VBOXTestSuite.PluginBase.Properties.Resources.DistanceBetweenLines), typeof(VBOXTestSuite.PluginBase.Properties.Resources))]
        public DistanceMetres? DistanceBetweenLines => DistanceDelta;

        #endregion
    }
}
