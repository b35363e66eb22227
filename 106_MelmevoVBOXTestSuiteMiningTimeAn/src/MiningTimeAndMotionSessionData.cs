using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// Class to provide session data for the Mining Time And Motion test suite.
    /// </summary>
    public class MiningTimeAndMotionSessionData : SessionDataBase
    {
        /// <summary>
        /// Gets a value indicating whether a change in time zone requires a reload for this plugin
        /// </summary>
        protected override bool ChangeInTimeZoneRequiresReload => true;
    }
}
