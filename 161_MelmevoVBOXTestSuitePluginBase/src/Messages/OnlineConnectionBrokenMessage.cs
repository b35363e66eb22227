/*
 * Message with a single flag stating whether the online connection is broken.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class OnlineConnectionBrokenMessage
    {
        public bool Broken { get; set; }
    }
}
