/*
 * Message pairing an axis channel with its redraw arguments; only this assembly sets them.
 */
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class AxisRedrawRequiredMessage
    {
        public ReDrawRequiredEventArgs EventArgs { get; internal set; }

        public AxisChannel Sender { get; internal set; }
    }
}
