using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public partial class GateInfo
    {
        /// <summary>A single line gate of the default size.</summary>
        public GateInfo(string key, string caption, bool mandatory, Color gateColour)
            : this(key, caption, mandatory, gateColour, false, GateType.NormalLine)
        {
        }
    }
}
