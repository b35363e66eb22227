/*
 * Gives a report header access to per-session J2909 brake test data by session name, on top of the
 * title handling in ReportHeaderBase.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    public class J2909BrakeTestReportHeader : ReportHeaderBase
    {
        private Dictionary<string, J2909BrakeTestSessionData> data;
        public J2909BrakeTestReportHeader(Dictionary<string, J2909BrakeTestSessionData> data, Func<string> title)
            : base(title)
        {
            this.data = data;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown session name and
        /// ArgumentNullException for a null one.
        /// </summary>
        public J2909BrakeTestSessionData GetSessiondata(string sessionName)
        {
            return data[sessionName];
        }
    }
}
