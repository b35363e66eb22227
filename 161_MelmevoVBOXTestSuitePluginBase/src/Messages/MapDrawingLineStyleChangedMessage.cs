namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Indicates that the line style used for drawing on the map changed
    /// </summary>
    public class MapDrawingLineStyleChangedMessage
    {
    }
}
