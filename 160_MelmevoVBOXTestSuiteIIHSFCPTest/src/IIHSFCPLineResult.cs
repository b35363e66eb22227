/*
 * Exposes one FCP run's line-crossing values as result columns. Time, Speed and Distance each
 * return the matching value held by TestRunLineResultBase. ResultColumn numbers 1 to 3 set the
 * column order, and LocalizableDescription takes each header from the plugin-base resources.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using PluginBaseResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    /// <summary>
    /// The result of a single run through the FCP test
    /// </summary>
    public class IIHSFCPLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// Read-only: the value comes straight from TimeAtLine, so whatever fills the base class
        /// decides what this column shows.
        /// </summary>
        [LocalizableDescription("Time", typeof(PluginBaseResources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time
        {
            get
            {
                return TimeAtLine;
            }
        }

        [LocalizableDescription("Speed", typeof(PluginBaseResources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour Speed
        {
            get
            {
                return SpeedAtLine;
            }
        }

        [LocalizableDescription("Distance", typeof(PluginBaseResources))]
        [ResultColumn(3)]
        public DistanceMetres Distance
        {
            get
            {
                return DistanceAtLine;
            }
        }
    }
}
