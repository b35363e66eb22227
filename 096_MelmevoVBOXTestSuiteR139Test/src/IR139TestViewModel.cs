/*
 * Requires a settable XAccelChannelToUse; with no access modifier, the interface is internal.
 */
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R139Test
{
    interface IR139TestViewModel
    {
        SessionChannelInfo XAccelChannelToUse { get; set; }
    }
}
