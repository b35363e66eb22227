/*
 * Report header for deceleration runs. It passes string-keyed session data, the settings and a
 * title callback to the base. It also uses the graph screenshot as the report image.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class ReportHeader : ReportHeaderBase<DecelTestSessionData, DecelSettings>
    {
        #region Constructors

        /// <summary>
        /// The title is a callback; DecelTestService passes a lambda over
        /// HeadingWithParametersToDisplay.
        /// </summary>
        public ReportHeader(Dictionary<string, DecelTestSessionData> data, DecelSettings settings, Func<string> title)
            : base(data, settings, title)
        {
        }

        #endregion Constructors

        #region Protected Properties
        protected override bool UsesGraphScreenShotAsImageInReport
        {
            get
            {
                return true;
            }
        }
        #endregion Protected Properties

    }
}
