/*
 * Report header for speed-range runs. It upcasts the typed session data for the base class and
 * reports that the graph screenshot is used as the report image.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.VBOXTestSuite.PluginBase;


    public class SpeedRangeBrakeTestReportHeader : BrakeTestReportHeaderBase
    {
        public SpeedRangeBrakeTestReportHeader(Dictionary<string, SpeedRangeBrakeTestSessionData> data, SpeedRangeBrakeTestSettings settings, Func<string> title) : base(data.ToDictionary(c => c.Key, d => (BrakeTestSessionData)d.Value), settings, title)
        {

        }



        protected override bool UsesGraphScreenShotAsImageInReport => true;
    }
}
