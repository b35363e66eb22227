/*
 * Presents one gate-line crossing as six result columns: time, speed and distance at the line, and
 * their deltas. Each column is ordered by ResultColumn and captioned from localised resources. The
 * `new` properties hide the base members and expose the base values as typed quantities.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Properties = Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplaneLineResult : TestRunLineResultBase
    {
        #region Common properties

        [LocalizableDescription("Time", typeof(Properties.Resources))]
        [ResultColumn(1)]
        public new TimeAlwaysInSeconds Time => TimeAtLine;

        [LocalizableDescription("Speed", typeof(Properties.Resources))]
        [ResultColumn(2)]
        public new SpeedKilometresPerHour Speed => SpeedAtLine;

        [LocalizableDescription("Distance", typeof(Properties.Resources))]
        [ResultColumn(3)]
        public new DistanceMetres Distance => DistanceAtLine;

        /// <summary>
        /// The three delta columns are nullable, so a line can report no difference value.
        /// </summary>
        [LocalizableDescription("TimeBetweenLines", typeof(Properties.Resources))]
        [ResultColumn(4)]
        public new TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

        [LocalizableDescription("SpeedBetweenLines", typeof(Properties.Resources))]
        [ResultColumn(5)]
        public new SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

        [LocalizableDescription("DistanceBetweenLines", typeof(Properties.Resources))]
        [ResultColumn(6)]
        public new DistanceMetres? DistanceBetweenLines => DistanceDelta;
        #endregion
    }
}
