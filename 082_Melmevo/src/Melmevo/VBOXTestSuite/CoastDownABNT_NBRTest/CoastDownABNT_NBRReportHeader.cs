/*
 * Holds the per-session data, settings and title for the coast-down report, and keeps two
 * caller-supplied dictionaries of string-keyed values for the report to read back.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    public class CoastDownABNT_NBRReportHeader : ReportHeaderBase<CoastDownABNT_NBRSessionData,
        CoastDownABNT_NBRSettings>
    {
        private Dictionary<string, double> cv0s;
        private Dictionary<string, double> cv2s;


        public CoastDownABNT_NBRReportHeader(
            Dictionary<string, CoastDownABNT_NBRSessionData> data, CoastDownABNT_NBRSettings settings,
            Func<string> title, Dictionary<string, double> cv0s, Dictionary<string, double> cv2s) : base(data,
            settings, title)
        {
            this.cv0s = cv0s;
            this.cv2s = cv2s;
        }
        /// <summary>
        /// Returns the dictionary passed to the constructor as it is, so changes made by the caller
        /// after construction show through here.
        /// </summary>
        internal Dictionary<string, double> CV0s => cv0s;

        internal Dictionary<string, double> CV2s => cv2s;
    }
}
