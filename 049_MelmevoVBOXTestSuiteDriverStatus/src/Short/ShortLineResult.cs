/*
 * Holds one row of the line result grid: event key, start time, end time, duration and a status
 * string, shown as columns 0 to 4 in that order through ResultColumn. Every setter raises a change
 * notification. ShortService sets StartTime and EndTime to the record time when the line arrives.
 * When a later closing line measures the row, ShortService rewrites its Duration and EndTime and
 * marks Status as PASS, FAIL or DISCARD.
 */
using System.Diagnostics;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Properties = Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    /// <summary>
    ///   This class holds line based result information.
    /// </summary>
    [DebuggerDisplay("{DescriptionInternal}->{EventKey}; {Duration}")]
    public class ShortLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// ShortService sets this to the key that matched (Condition_Away, tAwayKey, Condition_Road
        /// or tRoadKey). SetDuration and the discard step look rows up by this value. It stays null
        /// on rows that no branch matched.
        /// </summary>
        private string eventKey;

        private TimeAlwaysInSeconds startTime;

        private TimeAlwaysInSeconds endTime;

        /// <summary>
        /// Measured as the gap from this row's record time to the closing line's time. It is set to
        /// zero on rows marked DISCARD.
        /// </summary>
        private TimeAlwaysInSeconds duration;

        /// <summary>
        /// Null until ShortService assigns PASS, FAIL or DISCARD.
        /// </summary>
        private string status;

        /// <summary>
        /// Gets or sets EventKey.
        /// </summary>
        [ResultColumn(0)]
        [LocalizableDescription("Column_EventKey", typeof(Properties.Resources))]
        public string EventKey
        {
            get
            {
                return this.eventKey;
            }

            set
            {
                this.eventKey = value;
                this.OnPropertyChanged("EventKey", false);
            }
        }

        /// <summary>
        /// Gets or sets StartTime.
        /// </summary>
        [ResultColumn(1)]
        [LocalizableDescription("Column_StartTime", typeof(Properties.Resources))]
        public TimeAlwaysInSeconds StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                this.startTime = value;
                this.OnPropertyChanged("StartTime", false);
            }
        }

        /// <summary>
        /// Gets or sets EndTime.
        /// </summary>
        [ResultColumn(2)]
        [LocalizableDescription("Column_EndTime", typeof(Properties.Resources))]
        public TimeAlwaysInSeconds EndTime
        {
            get
            {
                return this.endTime;
            }

            // SetDuration sets this to StartTime + Duration. For example, a start of 100 s with a
            // duration of 3.2 s gives 103.2 s.
            set
            {
                this.endTime = value;
                this.OnPropertyChanged("EndTime", false);
            }
        }

        /// <summary>
        /// Gets or sets Duration.
        /// </summary>
        [ResultColumn(3)]
        [LocalizableDescription("Column_Duration", typeof(Properties.Resources))]
        public TimeAlwaysInSeconds Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                this.duration = value;
                this.OnPropertyChanged("Duration", false);
            }
        }

        /// <summary>
        /// Gets or sets Status.
        /// </summary>
        [ResultColumn(4)]
        [LocalizableDescription("Column_Status", typeof(Properties.Resources))]
        public string Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
                this.OnPropertyChanged("Status", false);
            }
        }
    }
}
