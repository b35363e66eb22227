/*
 * Binds the generic R139 test condition to Category A settings. The constructor only passes the
 * settings and session to the base, so all condition logic is inherited.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Resources = Melmevo.VBOXTestSuite.R139Test.Properties.Resources;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;


namespace Melmevo.VBOXTestSuite.R139Test.CategoryA
{
    public class R139CategoryATestCondition : R139TestCondition<R139CategoryASettings>
    {
        public R139CategoryATestCondition(R139CategoryASettings settings, SessionDataBase session) : base(settings, session)
        {
        }
    }
}
