namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class OutlineFile
    {
        /// <summary>The image of a point file's marker (absolute; a blank placeholder unless set).</summary>
        public string SolidImageFileName { get; set; } = "pack://application:,,,/Melmevo.VBOXTestSuite.PluginBase;component/Images/PointFileSolid.png";

        /// <summary>The marker's image once a filter leaves it unfilled (absolute; a blank placeholder unless set).</summary>
        public string UnFilledImageFileName { get; set; } = "pack://application:,,,/Melmevo.VBOXTestSuite.PluginBase;component/Images/PointFileUnFilled.png";
    }
}
