using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class MapAreaViewModel
    {
        private bool refresh;

        /// <summary>The plug-in's settings.</summary>
        private SettingsBase MySetting => parent?.MySetting;

        /// <summary>Flipped after each drawing of the map; the view draws the board again when it changes.</summary>
        public bool Refresh
        {
            get => refresh;
            set
            {
                refresh = value;
                PropertyChanged.Raise(this, nameof(Refresh));
            }
        }
    }
}
