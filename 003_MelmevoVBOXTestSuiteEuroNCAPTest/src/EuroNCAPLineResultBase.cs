using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    using DataSource;
    using Melmevo.Core;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Properties;

    /// <summary>
    /// The Euro NCAP single line results object - contains all the details of a SINGLE line
    /// </summary>
    public abstract class EuroNCAPLineResultBase : TestRunLineResultBase
    {
        /// <summary>
        /// Gets the Time the line was Reached
        /// </summary>
        [LocalizableDescription("Time", typeof(Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time
        {
            // These three properties expose the base line values under localised headers.
            // ResultColumn fixes the column order as time, then speed, then distance.
            get { return TimeAtLine; }
        }

        /// <summary>
        /// Gets the Speed when the line was reached.
        /// </summary>
        [LocalizableDescription("Speed", typeof(Resources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour Speed
        {
            get { return SpeedAtLine; }
        }

        /// <summary>
        /// Gets the Distance Travelled when the line was reached
        /// </summary>
        [LocalizableDescription("Distance", typeof(Resources))]
        [ResultColumn(3)]
        public DistanceMetres Distance
        {
            get { return DistanceAtLine; }
        }
    }
}
