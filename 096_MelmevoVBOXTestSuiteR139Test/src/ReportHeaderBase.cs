/*
 * R139 report header base that fixes the generic session and settings types to R139 and passes its
 * arguments straight to the generic base.
 */
namespace Melmevo.VBOXTestSuite.R139Test
{
    using System;
    using System.Collections.Generic;
    using Melmevo.VBOXTestSuite.PluginBase;

    public abstract class ReportHeaderBase : ReportHeaderBase<R139SessionData, R139Settings>
    {
        public ReportHeaderBase(Dictionary<string, R139SessionData> data, R139Settings settings, Func<string> title)
            : base(data, settings, title)
        {
        }

        /// <summary>
        /// Set to true, so reports of categorised results also get aggregate rows that are not
        /// selected.
        /// </summary>
        protected override bool ReturnUnselectedAggregateRowsToReportInCategorisedTestResults => true;
    }
}
