namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.TestConditions;
    using Melmevo.TestConditions.Common;
    using Melmevo.TestConditions.Interface;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Utilities = Melmevo.Utilities;

    /// <summary>
    /// Category B conditions. All behaviour comes from R139TestCondition working on Category B
    /// settings.
    /// </summary>
    public class R139CategoryBTestCondition : R139TestCondition<R139CategoryBSettings>
    {
        public R139CategoryBTestCondition(R139CategoryBSettings settings, SessionDataBase session)
            : base(settings, session)
        {
        }
    }
}
