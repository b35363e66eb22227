/*
 * Holds the short test's persisted settings. Each value sits in a [DataMember] private backing
 * field with a default, and each setter raises a change notification. ShortCondition ends the test
 * once time-since-midnight reaches MinimumTestDuration plus InactivityTimeout. ShortService checks
 * measured durations against MaximumRoadDuration and inactivity gaps against InactivityTimeout.
 * The line-results command flips ToggleLineResultDisplay.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    [DataContract]
    public class ShortSettings : BaseSettings
    {
        #region properties

        /// <summary>
        /// The heading carries only the short test's heading text, with an empty list of parameter
        /// elements.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters =>
            new HeadingTitle(Resources.HeadingTextShort, new List<HeadingTitle.TitleElemment>());

        #endregion

        #region Overrides
        /// <summary>
        /// Reports every time event as used in a test condition, whichever one is passed.
        /// </summary>
        protected override bool IsTimeEventOrEventTypeUsedInTestCondition(TimeEvent timeEvent)
        {
            return true;
        }


        #endregion

        #region Data members

        [DataMember]
        private double minimumTestDurationBackingField = 30;
        public double MinimumTestDuration
        {
            get => minimumTestDurationBackingField;
            set
            {
                minimumTestDurationBackingField = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        private double awayTimeTargetBackingField = 10;
        public double AwayTimeTarget
        {
            get => awayTimeTargetBackingField;
            set
            {
                awayTimeTargetBackingField = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pass limit in seconds. SetDuration passes a duration d when 0 &lt; d ≤ 2 or d is about
        /// 0, so 1.5 passes and 2.5 fails.
        /// </summary>
        [DataMember]
        private double maximumRoadDurationBackingField = 2;
        public double MaximumRoadDuration
        {
            get => maximumRoadDurationBackingField;
            set
            {
                maximumRoadDurationBackingField = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: last road event at 100 s and a record at 106 s gives 6 &gt; 5, so the
        /// inactivity flag for that record becomes 1.
        /// </summary>
        [DataMember]
        private double inactivityTimeoutBackingField = 5;
        public double InactivityTimeout
        {
            get => inactivityTimeoutBackingField;
            set
            {
                inactivityTimeoutBackingField = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        private bool toggleLineResultDisplayBackingField;
        public bool ToggleLineResultDisplay
        {
            get => toggleLineResultDisplayBackingField;
            set
            {
                // Writing the current value again returns early and raises no notification.
                if (value == toggleLineResultDisplayBackingField)
                {
                    return;
                }
                toggleLineResultDisplayBackingField = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
