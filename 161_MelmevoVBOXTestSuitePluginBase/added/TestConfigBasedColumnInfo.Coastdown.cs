namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class TestConfigBasedColumnInfo
    {
        /// <summary>True for a column whose cells are greyed where the run did not meet the test condition behind the column (a coastdown speed break).</summary>
        public bool GreyOutIfTestConditionNotMet { get; set; }

        /// <summary>True for a column whose value is a time taken (a coastdown speed break's elapsed time), not a time of day.</summary>
        public bool ElapsedTimeValue { get; set; }
    }
}
