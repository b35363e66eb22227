/*
 * Binds the shared report header to brake-test session data and settings. Its constructor passes
 * the session dictionary, the settings and the title delegate straight to the base.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

#nullable disable
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    public abstract class BrakeTestReportHeaderBase : ReportHeaderBase<BrakeTestSessionData, BrakeTestSettingsBase>
    {
        public BrakeTestReportHeaderBase(Dictionary<string, BrakeTestSessionData> data, BrakeTestSettingsBase settings, Func<string> title)
        : base(data, settings, title)
        {
        }
    }
}
