using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        /// <summary>
        /// The satellite-positioning record offset places from the one that the test is processing
        /// now (0 for that one), so that a run's start hook reads the record the run started on;
        /// null when no record is being processed.
        /// </summary>
        protected GNSSGroupChannelsRecord GetCurrentProcessedGPSRecord(PluginType plugin, int offset)
        {
            foreach (var grid in plugin.ResultGridAreas)
            {
                var record = grid.GetProcessingRecord(offset);
                if (record != null)
                {
                    return record;
                }
            }
            return null;
        }

        /// <summary>Selects, in the plug-in's selected session grid, the runs whose numbers are listed and no others.</summary>
        protected void SelectRuns(PluginType plugin, List<int> runs)
        {
            var grid = plugin.SelectedGridArea;
            if (grid == null)
            {
                return;
            }
            foreach (var result in grid.ResultItems.Where(c => !c.IsAggregateRow))
            {
                result.IsSelected = runs.Contains(result.Run);
            }
        }
    }
}
