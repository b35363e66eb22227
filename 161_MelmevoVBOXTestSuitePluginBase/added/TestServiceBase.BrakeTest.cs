using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        /// <summary>
        /// A test condition made while the session runs, living as long as the caller says (the
        /// brake test's brake-force window lives while its run is the current one).
        /// </summary>
        protected void AddDynamicTestCondition(PluginType plugin, SessionBase session, DynamicTestCondition condition, DynamicConditionLife life)
        {
            condition.AutoRemoveMode = life;
            AddDynamicTestCondition(plugin, session, condition);
        }
    }
}
