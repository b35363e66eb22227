using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public partial class TestRunResultBase
    {
        /// <summary>
        /// A run has started at this line (null when the start has no line): the run takes what
        /// it needs from its start (the brake tests' start speed). Nothing in the base.
        /// </summary>
        protected internal virtual void InitialiseTest(LineResult? startLine)
        {
        }
    }
}
