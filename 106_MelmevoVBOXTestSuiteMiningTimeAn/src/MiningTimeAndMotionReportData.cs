using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// Report row for one cycle. The caption properties are read from the resources on every get,
    /// so they follow the current UI culture rather than a value stored when the row was built.
    /// </summary>
    public class MiningTimeAndMotionReportData : ReportDataBase
    {
        #region Constructor
        /// <summary>
        /// The header is passed unchanged to the base report data. Nothing else is set here, so the
        /// data properties start at null or zero until they are assigned.
        /// </summary>
        public MiningTimeAndMotionReportData(ReportHeaderBase header) : base(header) { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the PrimaryVerticalAxisCaption
        /// </summary>
        public string PrimaryVerticalAxisCaption => Properties.Resources.Report_PrimaryVerticalAxisLabel;

        /// <summary>
        /// Gets the SecondaryVerticalAxisCaption
        /// </summary>
        public string SecondaryVerticalAxisCaption => Properties.Resources.Report_SecondaryVerticalAxisLabel;

        /// <summary>
        /// Gets the HorizontalAxisCaption
        /// </summary>
        public string HorizontalAxisCaption => Properties.Resources.Report_HorizontalAxisLabel;
        /// <summary>
        /// Gets the RunsCaption
        /// </summary>
        public string RunsCaption => Properties.Resources.Report_RunsCaption;

        /// <summary>
        /// Gets the TitleCaption
        /// </summary>
        public string TitleCaption => Properties.Resources.Report_Title;

        /// <summary>
        /// Gets the AvgDurationCaption
        /// </summary>
        public string AvgDurationCaption => Properties.Resources.Report_AvgDurationCaption;

        /// <summary>
        /// Gets the MaxSpeedCaption
        /// </summary>
        public string MaxSpeedCaption => Properties.Resources.Report_MaxSpeedCaption;

        /// <summary>
        /// Gets the AvgQueueTimeCaption
        /// </summary>
        public string AvgQueueTimeCaption => Properties.Resources.Report_AvgQueueTimeCaption;

        /// <summary>
        /// Gets the Cycle
        /// </summary>
        public string Cycle { get; set; }

        /// <summary>
        /// Gets the Speed
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Gets the Time
        /// </summary>
        public double Time { get; set; }


        /// <summary>
        /// Gets the Run
        /// </summary>
        public string Run { get; set; }

        /// <summary>
        /// Gets the Duration
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Gets the QueueDuration
        /// </summary>
        public double QueueDuration { get; set; }

        /// <summary>
        /// Gets the MaximumSpeed Record.
        /// </summary>
        public double MaximumSpeed { get; set; }
        /// <summary>
        /// Waiting has no documentation and nothing in these files reads it. Keep it public so that
        /// any report binding that uses it by name still resolves.
        /// </summary>
        public double Waiting { get; set; }
        #endregion
    }
}
