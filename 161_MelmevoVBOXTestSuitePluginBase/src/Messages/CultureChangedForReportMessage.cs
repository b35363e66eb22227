namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Indicates that the culture got changed by reporting process
    /// </summary>
    public class CultureChangedForReportMessage : UICultureChangedMessage
    {
    }
}
