using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class TestConfigBasedColumnInfo
    {
        /// <summary>
        /// A column of a channel's value over the run given without an aggregate mode (the R51
        /// test's wind speed column): the first mode, the channel's average over the run.
        /// </summary>
        public TestConfigBasedColumnInfo(ChannelInfo channel, ResultColumnAttribute resultColumn)
            : this(channel, resultColumn, eAggregateMode.Average)
        {
        }
    }
}
