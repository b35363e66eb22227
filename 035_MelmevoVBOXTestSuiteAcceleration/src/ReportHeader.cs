/*
 * Builds the acceleration report header by passing session data, settings and a title callback to
 * the base class, and turns on the graph screenshot as the report image.
 */
using System;
using System.Collections.Generic;

using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    #region ReportHeader

    public class ReportHeader : ReportHeaderBase<AccelTestSessionData, AccelSettings>
    {
        public ReportHeader(Dictionary<string, AccelTestSessionData> data, AccelSettings settings, Func<string> title)
            : base(data, settings, title)
        {
        }

        protected override bool UsesGraphScreenShotAsImageInReport => true;
    }

    #endregion ReportHeader
}
