using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.Workspace
{
    /// <summary>
    /// Model class that represents the setting of Workspace Plugin
    /// </summary>
    public class WorkspaceSettings : SettingsBase
    {
        /// <summary>
        /// Returns the string that is appended with settings
        /// </summary>
        protected override HeadingTitle HeadingWithParameters => new HeadingTitle(string.Empty, null);
    }
}
