using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.WPF.Controls;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    /// <summary>
    /// Defines how and what is stored for later viewing when a plugin is closed on the plugin form
    /// </summary>
    public class SessionData : SessionDataView
    {
        #region Constructor
        /// <summary>
        /// Uses only the base session-data view. It adds no extra stored fields.
        /// </summary>
        public SessionData()
            : base()
        {
        }
        #endregion
    }
}
