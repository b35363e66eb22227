/*
 * Two modes for an XY source on the map: ReplacePrimary or ComparePosition.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public enum XYSourceMode
    {
        ReplacePrimary,
        ComparePosition
    }
}
