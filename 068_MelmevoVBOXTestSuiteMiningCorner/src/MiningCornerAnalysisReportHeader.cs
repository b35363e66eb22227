/*
 * Hands the keyed session data, the settings and a deferred title function straight to the generic
 * report header base, adding no behaviour of its own.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    public class MiningCornerAnalysisReportHeader : ReportHeaderBase<MiningCornerAnalysisSessionData, MiningCornerAnalysisSettings>
    {
        public MiningCornerAnalysisReportHeader(Dictionary<string, MiningCornerAnalysisSessionData> data, Func<string> title, MiningCornerAnalysisSettings settings)
           : base(data, settings, title)
        {
        }
    }
}
