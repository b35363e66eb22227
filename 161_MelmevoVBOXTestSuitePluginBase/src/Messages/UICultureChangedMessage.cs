/*
 * Empty marker message with no data; CultureChangedForReportMessage derives from it.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class UICultureChangedMessage
    {
    }
}
