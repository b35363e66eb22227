/*
 * Report header for R78 runs. It upcasts each session entry to BrakeTestSessionData for the base
 * class and keeps the typed settings, which R78BrakeTestReportData uses to read the force
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Utilities.Controls.Report;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    public class R78BrakeTestReportHeader : BrakeTestReportHeaderBase
    {
        R78BrakeTestSettings settings;
        public R78BrakeTestReportHeader(Dictionary<string, R78BrakeTestSessionData> data, R78BrakeTestSettings settings, Func<string> title) : base(data.ToDictionary(c => c.Key, d => (BrakeTestSessionData)d.Value), settings, title)
        {
            this.settings = settings;
        }

        internal R78BrakeTestSettings Settings => settings;


        protected override bool UsesGraphScreenShotAsImageInReport => true;
    }
}
