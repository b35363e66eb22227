using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public abstract partial class SettingsBase
    {
        /// <summary>The map's comparison view of the plug-in's paths; null when the plug-in shows none.</summary>
        public XYComparisonSettings XYComparisonSettings { get; set; }
    }
}
