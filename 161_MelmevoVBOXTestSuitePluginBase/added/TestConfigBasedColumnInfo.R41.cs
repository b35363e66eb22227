using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class TestConfigBasedColumnInfo
    {
        // The R41 test (048) gives its columns one more flag after the column order:
        // excludeFromAccuracy, the newer plug-ins' column option of keeping the column out of the
        // accuracy row; this grid has no accuracy row, so it is taken and not kept (as in
        // ResultColumnAttribute).

        public TestConfigBasedColumnInfo(ChannelInfo channel, ResultColumnAttribute resultColumn, eAggregateMode mode, bool dynamicColumnOrder, bool excludeFromAccuracy)
            : this(channel, resultColumn, mode, dynamicColumnOrder)
        {
        }

        public TestConfigBasedColumnInfo(string propertyName, ParameterUnitType unitType, ResultColumnAttribute resultColumn, ResourceMapper description, bool dynamicColumnOrder, bool excludeFromAccuracy, ChannelInfo testResultColumnChannelForUserDefinedLineCondition, AggregateMode testResultColumnModeForUserDefinedLineCondition, LineCondition correspondingLineCondition)
            : this(propertyName, unitType, resultColumn, description, dynamicColumnOrder, testResultColumnChannelForUserDefinedLineCondition, testResultColumnModeForUserDefinedLineCondition, correspondingLineCondition)
        {
        }
    }
}
