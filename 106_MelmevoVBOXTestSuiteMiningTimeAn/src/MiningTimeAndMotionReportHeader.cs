/*
 * Report header that hands session data, settings and a title delegate to the generic base header.
 * Note that the base takes the settings before the title.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    public class MiningTimeAndMotionReportHeader : ReportHeaderBase<MiningTimeAndMotionSessionData, MiningTimeAndMotionSettings>
    {
        #region Constructors
        public MiningTimeAndMotionReportHeader(MiningTimeAndMotionSessionData sessionData, Func<string> reportTitle, MiningTimeAndMotionSettings settings)
            : base(sessionData, settings, reportTitle)
        { }
        #endregion
    }
}
