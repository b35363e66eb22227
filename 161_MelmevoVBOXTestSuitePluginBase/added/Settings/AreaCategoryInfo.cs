using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Describes a kind of map area that a plug-in asks the user to mark
    /// (SettingsBase.AreasToBeCaptured): its key, caption, colour and geometry.
    /// </summary>
    public class AreaCategoryInfo
    {
        public AreaCategoryInfo(string categoryKey, string categoryCaption, Color colour, GeometryType geometryType = GeometryType.Default, bool mandatory = false)
        {
            CategoryKey = categoryKey;
            CategoryCaption = categoryCaption;
            Colour = colour;
            GeometryType = geometryType;
            Mandatory = mandatory;
        }

        public string CategoryKey { get; }

        public string CategoryCaption { get; }

        public Color Colour { get; }

        public GeometryType GeometryType { get; }

        public bool Mandatory { get; }
    }
}
