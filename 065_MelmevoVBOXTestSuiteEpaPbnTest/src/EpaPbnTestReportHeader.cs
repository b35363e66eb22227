namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System;
    using System.Collections.Generic;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using Melmevo.VBOXTestSuite.PluginBase;

    /// <summary>
    /// Class EpaPbnTestReportHeader.
    /// Implements the <see cref="ReportHeaderBase{T, U}" />
    /// </summary>
    /// <seealso cref="ReportHeaderBase{T, U}" />
    public class EpaPbnTestReportHeader : ReportHeaderBase<EpaPbnTestSessionData, EpaPbnTestSettings>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EpaPbnTestReportHeader"/> class.
        /// </summary>
        /// <param name="sessionDataCollection">The session data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="title">The title.</param>
        public EpaPbnTestReportHeader(Dictionary<string, EpaPbnTestSessionData> sessionDataCollection, EpaPbnTestSettings settings, Func<string> title)
            : base(sessionDataCollection, settings, title)
        {
        }
    }
}
