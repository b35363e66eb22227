using System;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// No relation between ProgressValue, ProgressStep and ProgressMax is enforced here; for
    /// example, value 25 with max 100 reads as a quarter done.
    /// </summary>
    public class ProgressBarMessage
    {
        /// <summary>
        /// Progress bar type
        /// </summary>
        public eProgressBarType ProgressBarType { get; set; }

        /// <summary>
        /// Progress bar value
        /// </summary>
        public double ProgressValue { get; set; }

        /// <summary>
        /// Progress bar step 
        /// </summary>
        public int ProgressStep { get; set; }

        /// <summary>
        /// Progress bar max value
        /// </summary>
        public double ProgressMax { get; set; }

        /// <summary>
        /// Progress bar message
        /// </summary>
        public string ProgressMessage { get; set; }

    }
}
