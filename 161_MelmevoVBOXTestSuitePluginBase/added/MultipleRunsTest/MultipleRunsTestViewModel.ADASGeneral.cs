using System.Linq;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass>
    {
        /// <summary>
        /// Adds a column of the channel, aggregated by the mode, to the result grid after the
        /// columns it has (the ADAS general test's column of a pass condition's channel); a
        /// column the user can remove again.
        /// </summary>
        protected void AddColumnToResultGrid(ChannelInfo channel, eAggregateMode defaultMode)
        {
            double order = GridColumns.Count == 0 ? 1 : GridColumns.Max(c => c.OriginalOrder) + 1;
            GridColumnInfo column = new GridColumnInfo(this, channel, order, new AggregateMode(defaultMode, defaultMode.LocalisedString()), false, true, null);
            GridColumns.Add(column);
            CurrentlySelectedColumn = column;
        }
    }
}
