/*
 * Holds the serialized settings of this test. These are the run timeout, the warning window
 * applied to the Audible and Visual results, and the trigger timeout that LongService adds to the
 * record time to keep the trigger-timeout channel at 1. Each setter raises a property change
 * notification, and the heading shows TimeoutDuration.
 */
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    [DataContract]
    public class LongSettings : BaseSettings
    {
        public LongSettings()
        {

        }
        /// <summary>
        /// Rebuilt on every read, so the heading always shows the current TimeoutDuration.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters => RefreshHeading();

        /// <summary>
        /// Every time event counts as used by the test conditions.
        /// </summary>
        protected override bool IsTimeEventOrEventTypeUsedInTestCondition(TimeEvent timeEvent)
        {
            return true;
        }

        [DataMember]
        private double timeoutDurationBackingField = 5.0;
        public double TimeoutDuration
        {
            get => timeoutDurationBackingField;
            set
            {
                timeoutDurationBackingField = value;
                OnPropertyChanged(nameof(TimeoutDuration));
            }
        }

        [DataMember]
        private double warningWindowDurationBackingField = 3.0;
        public double WarningWindowDuration
        {
            get => warningWindowDurationBackingField;
            set
            {
                warningWindowDurationBackingField = value;
                OnPropertyChanged(nameof(WarningWindowDuration));
            }
        }

        [DataMember]
        private double triggerTimeoutDurationBackingField = 2.0;
        public double TriggerTimeoutDuration
        {
            get => triggerTimeoutDurationBackingField;
            set
            {
                triggerTimeoutDurationBackingField = value;
                OnPropertyChanged(nameof(TriggerTimeoutDuration));
            }
        }

        [DataMember]
        private KeyValuePair<ChannelTriggerConditions, string>? selectedTriggerConditionBackingField;

        /// <summary>
        /// Formats the resource heading with TimeoutDuration and no extra title elements.
        /// </summary>
        private HeadingTitle RefreshHeading()
        {
            return new HeadingTitle(string.Format(Properties.Resources.HeadingTextLong, TimeoutDuration), new List<HeadingTitle.TitleElemment>());
        }
    }
}
