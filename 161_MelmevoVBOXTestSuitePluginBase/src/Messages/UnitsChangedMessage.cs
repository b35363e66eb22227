namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Indicates that the units changed
    /// </summary>
    public class UnitsChangedMessage
    {
    }
}
