using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.WPF.Controls;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.DataSource.VehicleChannels;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    /// <summary>
    /// Defines how and what is stored for later viewing when a plugin is closed on the plugin form
    /// </summary>
    public class TriggerBrakeTestSessionData : BrakeTestSessionData
    {
        #region Constructor
        /// <summary>
        /// Stores no extra fields beyond the shared brake-test session data.
        /// </summary>
        public TriggerBrakeTestSessionData() : base()
        { 
        }
        #endregion
    }
}
