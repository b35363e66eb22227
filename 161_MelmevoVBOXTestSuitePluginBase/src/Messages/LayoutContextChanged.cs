/*
 * Message carrying the new layout context in a settable property.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class LayoutContextChanged
    {
        public LayoutContext Context { get; set; }
    }
}
