using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.Utilities.GreatCircle;
using Melmevo.DataTypes;
using Melmevo.Core.PlugIn;
using Melmevo.FileRoutines;
using Enumerable = System.Linq.Enumerable;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBOXTestSuite.PluginBase.CustomTestConditions;
using Melmevo.FileRoutines.MelmevoDataFile;
using System.CodeDom.Compiler;
using System.Linq.Expressions;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Represents a test condition that is triggered by a CAN time based event
    /// </summary>
    public partial class TimeEventCondition : IEvaluatesToBoolean, IXmlSerializable, IEquatable<IEvaluatesToBoolean>, ICustomLineCondition
    {
        /// <summary>
        /// The utc time of the time event (with day count)
        /// </summary>
        private double utcTimeWithDay = 0;

        /// <summary>
        /// Utilities to help with adding time events onto report charts
        /// </summary>
        public void Clear()
        {
            // Need also to not only clear the list of events but also make sure that the utctime being
            // tested for is "empty" again or repeated passes will detect the previous run settings
            // The combomanmager.cs reloads the master list from the xml for the next pass and
            //this can set the utctime again if not cleared.
            utcTimeWithDay = 0;
        }

        /// <summary>
        /// Replaces any previous value; this condition tracks a single event time, so only the last
        /// one added is tested.
        /// </summary>
        public void AddTimeEventTime(double time)
        {
            utcTimeWithDay = time;
        }
        /// <summary>
        /// The event time of the occuting event
        /// </summary>
        /// 
        private TimeSeconds evtTime;
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeEventCondition"/> class.
        /// </summary>
        /// <param name="timeEventCaption">The time event caption.</param>
        public TimeEventCondition(string timeEventCaption)
        {
            // The caption also seeds SourceDescription, which becomes Description on each
            // evaluation that fires.
            TimeEventCaption = timeEventCaption;
            SourceDescription = TimeEventCaption;
        }

        public string SourceDescription { get; set; }
        /// <summary>
        /// Gets the time event caption.
        /// </summary>
        /// <value>The time event caption.</value>
        public string TimeEventCaption { get; }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="data">The sample.</param>
        /// <param name="oldData">The old sample.</param>
        /// <param name="distance">The distance in feet.</param>
        /// <param name="oldDistance">The old distance in feet.</param>
        /// <param name="sampleRateHz">The sample rate in Hz.</param>
        /// <param name="dayCount">GPS day count</param>
        /// <param name="oldDayCount">Oldk GPS day count</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
             VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            double sampleRateHz,
            int dayCount = 0,
            int oldDayCount = 0)
        {
            // Forwards with no acceleration state and a NaN maximum event time, and not as a first
            // pass.
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount, false);
        }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="data">The sample.</param>
        /// <param name="oldData">The old sample.</param>
        /// <param name="distance">The distance in feet.</param>
        /// <param name="oldDistance">The old distance in feet.</param>
        /// <param name="acccelerationState">The acceleration state</param>
        /// <param name="maximumEventTime">The maximum evet time</param>
        /// <param name="sampleRateHz">The sample rate in Hz.</param>
        /// <param name="dayCount">GPS day count</param>
        /// <param name="oldDayCount">Oldk GPS day count</param>
        /// <param name="isFirstPass">Flag to indicate if this is the first pass in a two pass analysis</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
            VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            AccelerationState acccelerationState,
            double maximumEventTime,
            double sampleRateHz,
            int dayCount = 0,
            int oldDayCount = 0,
            bool isFirstPass = false)
        {
            // Fires only on the step where time crosses the event, old time below it and new time
            // at or above it, so it does not fire again on later samples. With the stored value
            // still 0 after Clear, any step from a negative to a non-negative time would fire.
            if (utcTime >= this.utcTimeWithDay && oldUtcTime < utcTimeWithDay)
            {

                Description = SourceDescription;

                // Reports the recorded event time rather than the sample time, so the result does
                // not depend on where the sample boundary fell.
                EventTime = (TimeSeconds)utcTimeWithDay;

                return true;
            }

            // Description is reset on every non-firing call, so it holds the source text only
            // straight after a firing evaluation.
            Description = string.Empty;

            return false;
        }

        /// <summary>
        /// Evaluates the specified vbb file.
        /// </summary>
        /// <param name="vboxType">The VBOX type.</param>
        /// <param name="vbb">The VBB file to analyse.</param>
        /// <param name="group">The selected group.</param>
        /// <param name="groupData">The selected group data.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The previous distance.</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor,
            ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups, List<(int, GroupRecord,
            List<(int, List<GroupRecord>)>)> sampleRecords, int currentIndex, double gpsSampleRateHz,
            AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {
            // Assumes the GPS group has a channel named "time"; if it does not, channel is null
            // and the next line throws.
            var channel = gpsGroup.Channels.FirstOrDefault(c => c.Channel.Name == "time");
            var recordTime = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, channel.Channel);
            // Reads the record before currentIndex, so currentIndex must be at least 1.
            var oldTime = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, channel.Channel);

            // The same crossing test as the sample-based overload, applied to the raw time channel
            // of two consecutive records.
            if (recordTime >= utcTimeWithDay && oldTime < utcTimeWithDay)
            {
                Description = SourceDescription;
                var dict = vbb.Dictionaries.Find(c => c.Key == "GNSS Offset");
                double offset = 0;
                // Find returns a default entry with a null Key when no "GNSS Offset" entry exists,
                // and the offset then stays 0.
                if (!string.IsNullOrEmpty(dict.Key))
                {
                    offset = Convert.ToDouble(dict.Value);
                }

                // Subtracts the GNSS offset and scales to units of 1/10000 s, for example event
                // 3600.5 with offset 18 gives (3600.5 - 18) * 10000 = 35825000.
                EventTime = (TimeSeconds)((utcTimeWithDay - offset) * 10000);
                return true;
            }

            Description = string.Empty;
            return false;
        }

        /// <summary>
        /// If the time sensitive condition has a 'delay time' set
		/// and the condition becomes true then we need to track this.
		/// The reason for this is that a delay timer will run on top of the trigger.
		/// Once the timer runs out, the trigger might be active, might not.
		/// If the user has not specified a delay time then we can just use the 
		/// trigger time.
        /// </summary>
        /// <value>The initial delay condition trigger time.</value>
        public TimeSeconds InitialDelayConditionTriggerTime
        {
            // No delay timer is kept, so NaN is always reported.
            get { return double.NaN; }
        }

        /// <summary>
        /// Gets a unique description for the condition type.
        /// </summary>
        /// <value>The unique description.</value>
        public string Description { get; private set; }

        public int EventTimePriority { get; set; }

        public bool EventOccurredOnPreviousDay { get { return false; } }

        /// <summary>
        /// Gets whether the condition used zero speed as part of its criteria
        /// </summary>
        public bool IsZeroSpeedCondition { get { return false; } }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {

        }

        public void WriteXml(XmlWriter writer)
        {

        }
        #endregion

        public void ClearInitialDelayConditionTriggerTime()
        {

        }

        public void SetInitialValue(Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance,
            double oldDistance, double eventTime)
        {

        }

        public void SetTestStartTime(double testStartTime, int dayCount)
        {

        }

        public void SetEndSpeedValue()
        {

        }

        public bool Equals(IEvaluatesToBoolean other)
        {
            // Never equal to anything, including itself, so each time event condition is treated
            // as distinct.
            return false;
        }

        public Melmevo.DataSource.TimeSeconds EventTime
        {
            get
            {
                return evtTime;
            }
            private set
            {
                evtTime = value;
            }
        }

        public bool IsOutsideToleranceCondition { get; private set; }

        /// <summary>
        /// Reports the default value of the enum.
        /// </summary>
        public BrakeTriggerEventType BrakeTriggerEvent { get { return 0; } }

        public void SetInitialValue(VbbFile vbb, ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups, List<(int, GroupRecord, List<(int, List<GroupRecord>)>)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime)
        {
        }
    }
    /// <summary>
    /// Represents a test condition that is triggered by a DBC decoded CAN time based event
    /// </summary>
    public partial class TimeEventTypeCondition : IEvaluatesToBoolean, IXmlSerializable, IEquatable<IEvaluatesToBoolean>, ICustomLineCondition
    {
        List<double> utctimesWithDay = new List<double>();
        /// <summary>
        /// Utilities to help with adding time events onto report charts
        /// </summary>
        public void Clear()
        {
            // Removes every stored time, so conditions from an earlier pass cannot fire again when
            // the list is loaded once more.
            utctimesWithDay.Clear();
        }

        public void AddTimeEventTime(double time)
        {
            // Times are added, never replaced; duplicates are kept and several events may be
            // tested together.
            utctimesWithDay.Add(time);
        }
        /// <summary>
        /// The event time of the occuting event
        /// </summary>
        /// 
        private TimeSeconds evtTime;
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeEventTypeCondition"/> class.
        /// </summary>
        /// <param name="timeEventTypeId">The time event type id.</param>
        public TimeEventTypeCondition(string timeEventTypeId)
        {
            TimeEventTypeId = timeEventTypeId;
            SourceDescription = timeEventTypeId;
        }

        public string SourceDescription { get; set; }
        /// <summary>
        /// Gets the time event type id.
        /// </summary>
        /// <value>The time event type id.</value>
        public string TimeEventTypeId { get; }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="data">The sample.</param>
        /// <param name="oldData">The old sample.</param>
        /// <param name="distance">The distance in feet.</param>
        /// <param name="oldDistance">The old distance in feet.</param>
        /// <param name="sampleRateHz">The sample rate in Hz.</param>
        /// <param name="dayCount">GPS day count</param>
        /// <param name="oldDayCount">Oldk GPS day count</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
            VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            double sampleRateHz,
            int dayCount = 0,
            int oldDayCount = 0)
        {
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount, false);
        }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="data">The sample.</param>
        /// <param name="oldData">The old sample.</param>
        /// <param name="distance">The distance in feet.</param>
        /// <param name="oldDistance">The old distance in feet.</param>
        /// <param name="acccelerationState">The acceleration state</param>
        /// <param name="maximumEventTime">The maximum evet time</param>
        /// <param name="sampleRateHz">The sample rate in Hz.</param>
        /// <param name="dayCount">GPS day count</param>
        /// <param name="oldDayCount">Oldk GPS day count</param>
        /// <param name="isFirstPass">Flag to indicate if this is the first pass in a two pass analysis</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
            VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            AccelerationState acccelerationState,
            double maximumEventTime,
            double sampleRateHz,
            int dayCount = 0,
            int oldDayCount = 0,
            bool isFirstPass = false)
        {


            // Fires when any stored time lies in the half-open interval (oldUtcTime, utcTime].
            if (utctimesWithDay.Any(u => utcTime >= u && oldUtcTime < u))
            {
                // When more than one stored time falls within the step, the first one in insertion
                // order is reported, not the earliest.
                EventTime = (TimeSeconds)utctimesWithDay.FirstOrDefault(u => utcTime >= u && oldUtcTime < u);

                Description = SourceDescription;

                return true;
            }

            // Cleared on each non-firing call, in the same way as TimeEventCondition.
            Description = string.Empty;

            return false;
        }

        /// <summary>
        /// Evaluates the specified vbb file.
        /// </summary>
        /// <param name="vboxType">The VBOX type.</param>
        /// <param name="vbb">The VBB file to analyse.</param>
        /// <param name="group">The selected group.</param>
        /// <param name="groupData">The selected group data.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The previous distance.</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor,
            ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups, List<(int, GroupRecord,
            List<(int, List<GroupRecord>)>)> sampleRecords, int currentIndex, double gpsSampleRateHz,
            AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {
            // Needs a GPS channel named "time"; without one, channel is null and the next line
            // throws.
            var channel = gpsGroup.Channels.FirstOrDefault(c => c.Channel.Name == "time");
            var recordTime = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, channel.Channel);
            // Reads the previous record, so currentIndex must be at least 1.
            var oldTime = gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, channel.Channel);

            if (utctimesWithDay.Any(u => recordTime >= u && oldTime < u))
            {
                Description = SourceDescription;
                var dict = vbb.Dictionaries.Find(c => c.Key == "GNSS Offset");
                // When several stored times fall within the step, the first one added is used.
                var utcTime = utctimesWithDay.FirstOrDefault(u => recordTime >= u && oldTime < u);
                double offset = 0;
                // An absent "GNSS Offset" entry yields a default pair with a null Key, so no
                // offset is applied.
                if (!string.IsNullOrEmpty(dict.Key))
                {
                    offset = Convert.ToDouble(dict.Value);
                }

                // Converts to units of 1/10000 s after removing the offset, for example (100.0 -
                // 0) * 10000 = 1000000.
                EventTime = (TimeSeconds)((utcTime - offset) * 10000);
                return true;
            }

            Description = string.Empty;
            return false;
        }

        /// <summary>
        /// If the time sensitive condition has a 'delay time' set
		/// and the condition becomes true then we need to track this.
		/// The reason for this is that a delay timer will run on top of the trigger.
		/// Once the timer runs out, the trigger might be active, might not.
		/// If the user has not specified a delay time then we can just use the 
		/// trigger time.
        /// </summary>
        /// <value>The initial delay condition trigger time.</value>
        public TimeSeconds InitialDelayConditionTriggerTime
        {
            get { return double.NaN; }
        }

        /// <summary>
        /// Gets a unique description for the condition type.
        /// </summary>
        /// <value>The unique description.</value>
        public string Description { get; private set; }

        public int EventTimePriority { get; set; }

        public bool EventOccurredOnPreviousDay { get { return false; } }

        /// <summary>
        /// Gets whether the condition used zero speed as part of its criteria
        /// </summary>
        public bool IsZeroSpeedCondition { get { return false; } }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {

        }

        public void WriteXml(XmlWriter writer)
        {

        }
        #endregion

        public void ClearInitialDelayConditionTriggerTime()
        {

        }

        public void SetInitialValue(Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance,
            double oldDistance, double eventTime)
        {

        }

        public void SetInitialValue(VbbFile vbb, ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups, List<(int, GroupRecord, List<(int, List<GroupRecord>)>)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime)
        {

        }

        public void SetTestStartTime(double testStartTime, int dayCount)
        {

        }

        public void SetEndSpeedValue()
        {

        }

        public bool Equals(IEvaluatesToBoolean other)
        {
            // Never equal to anything, so each instance stays distinct.
            return false;
        }

        public Melmevo.DataSource.TimeSeconds EventTime
        {
            get
            {
                return evtTime;
            }
            private set
            {
                evtTime = value;
            }
        }

        public bool IsOutsideToleranceCondition { get; private set; }

        /// <summary>
        /// Reports the default value of the enum.
        /// </summary>
        public BrakeTriggerEventType BrakeTriggerEvent { get { return 0; } }
    }
}
