namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Settings of the images drawn from the data; the map's lines are drawn again once they move
    /// by more than 1 / SmoothCurvatureLevel pixels.
    /// </summary>
    public class CubeImageSettings
    {
        public static CubeImageSettings DefaultImageSettings { get; } = new CubeImageSettings();

        public MapImageSettings MapImageSettings { get; } = new MapImageSettings();
    }

    public class MapImageSettings
    {
        /// <summary>1: a line is drawn again once it moves by a pixel.</summary>
        public double SmoothCurvatureLevel { get; set; } = 1;
    }
}
