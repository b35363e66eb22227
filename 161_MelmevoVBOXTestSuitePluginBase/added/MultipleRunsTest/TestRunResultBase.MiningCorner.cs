namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class TestRunResultBase
    {
        /// <summary>
        /// The whole days to add to StartTime to reach the run's start from the midnight of the
        /// session's first day: StartTime is the UTC time including the day count, so none.
        /// </summary>
        public int StartDay => 0;

        /// <summary>The whole days to add to EndTime, as StartDay: none, EndTime counts the days itself.</summary>
        public int EndDay => 0;
    }
}
