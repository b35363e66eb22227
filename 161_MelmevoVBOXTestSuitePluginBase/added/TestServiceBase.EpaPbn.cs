using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        /// <summary>
        /// A test condition made while the session runs (a check that follows a run, say) joins the
        /// session's grid area as a test setup of its own, made as the plug-in's own setups are.
        /// </summary>
        protected void AddDynamicTestCondition(PluginType plugin, SessionBase session, DynamicTestCondition condition)
        {
            var grid = GetGridArea(plugin, session);
            if (grid == null)
            {
                return;
            }
            var setup = new TestSetup(condition.StartCondition, condition.EndCondition, condition.ResetCondition, condition.LineCondition,
                condition.PreStartCondition, condition.PreEndCondition, condition.TestRegionValidationConditionForSetup,
                condition.AllowRestartOnSampleSampleAsEnding, plugin.RequiredChannelsForTestSetup, condition.MFDD,
                (ICorrectedDistanceSettings)CorrectedDistanceSettings.Instance, (ICentrelineDeviationSettings)CentrelineDeviationSettings.Instance, true, false)
            {
                Id = condition.Id,
            };
            grid.AddNewDynamicTest(condition, setup);
        }
    }
}
