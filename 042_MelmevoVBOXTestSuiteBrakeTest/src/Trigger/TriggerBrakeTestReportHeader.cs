using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    /// <summary>
    /// Defines parameters to appear in the heading of a trigger brake test pdf report.
    /// </summary>
    public class TriggerBrakeTestReportHeader : BrakeTestReportHeaderBase
    {
        /// <summary>
        /// Casts each session entry to BrakeTestSessionData for the base class, keeping the keys.
        /// The report image is a graph screenshot.
        /// </summary>
        public TriggerBrakeTestReportHeader(Dictionary<string, TriggerBrakeTestSessionData> data, TriggerBrakeTestSettings settings, Func<string> title) : base(data.ToDictionary(c => c.Key, d => (BrakeTestSessionData)d.Value), settings, title)
        {
        }
        /// <inheritdoc/>
        protected override bool UsesGraphScreenShotAsImageInReport => true;
    }
}
