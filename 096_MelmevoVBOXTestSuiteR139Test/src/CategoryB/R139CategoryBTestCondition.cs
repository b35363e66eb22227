namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.TestConditions;
    // using Melmevo.TestConditions.Common; (a namespace of another generation: nothing in it is used)
    // using Melmevo.TestConditions.Interface; (a namespace of another generation: nothing in it is used)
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
