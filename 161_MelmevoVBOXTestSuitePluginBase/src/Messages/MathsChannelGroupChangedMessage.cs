/*
 * Message reporting that a maths channel changed group, with its parent plugin view model and the
 * group ID it had before.
 */
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class MathsChannelGroupChangedMessage
    {
        public Melmevo.VBOXTestSuite.PluginBase.Settings.MathsChannel MathsChannel { get; set; }

        public PluginViewModelBase Parent { get; set; }

        public int OldGroupId { get; set; }
    }
}
