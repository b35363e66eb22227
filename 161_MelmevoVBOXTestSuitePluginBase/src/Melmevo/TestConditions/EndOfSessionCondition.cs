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
using Melmevo.Maths.Conversions;
using Melmevo.Utilities.GreatCircle;
using Melmevo.DataTypes;
using Melmevo.Core.PlugIn;
using Melmevo.FileRoutines;
using Enumerable = System.Linq.Enumerable;
using Melmevo.FileRoutines.MelmevoDataFile;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Represents the session end condition
    /// </summary>
    public class EndOfSessionCondition : IEvaluatesToBoolean, IXmlSerializable, IEquatable<IEvaluatesToBoolean>
    {
        /// <summary>
        /// Gets or sets the EndOfSessionReached flag.
        /// </summary>
        /// <value>
        /// The EndOfSessionReached flag.
        /// </value>
        public bool EndOfSessionReached { get; set; }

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
        /// <returns>True if evaluates to true else false.</returns>
        public bool Evaluate(
            VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            double sampleRateHz,
            int dayCount,
            int oldDayCount)
        {
            // Forwards with no acceleration state and a NaN maximum event time; this overload
            // never runs as a first pass.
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
        /// <returns>True if evaluates to true else false.</returns>
        public bool Evaluate(
            VBoxType vboxType,
            Sample data,
            Sample oldData,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            AccelerationState cccelerationState,
            double maximumEventTime,
            double sampleRateHz,
            int dayCount,
            int oldDayCount,
            bool isFirstPass = false)
        {
            // If the stop test button clicked.
            if (EndOfSessionReached)
            {
                // The event is stamped with the UTC time of the sample being evaluated when the
                // stop request is seen, not the time the request was made.
                EventTime = (TimeSeconds)utcTime;

                // The flag is cleared as soon as it is consumed, so one stop request fires the
                // condition exactly once; a later evaluation returns false until the flag is set
                // again.
                EndOfSessionReached = false;

                // Every argument except utcTime is ignored; this condition depends only on the
                // stop flag.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="vbbFile">The vbb file.</param>
        /// <param name="vboxType">The VBOX type.</param>
        /// <param name="data">The data.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="index">The data index.</param>
        /// <param name="oldIndex">The previous data index.</param>
        /// <param name="timechannel">The true time.</param>
        /// <param name="oldTimechannel">The previous true time.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The previous distance.</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
            VbbFile vbbFile,
            VBoxType vboxType,
            Dictionary<int, List<byte[]>> data,
            int index,
            int oldIndex,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            double sampleRateHz)
        {
            // This overload fires on every call regardless of the stop flag and leaves EventTime
            // unchanged.
            return true;
        }

        /// <summary>
        /// Evaluates the specified data.
        /// </summary>
        /// <param name="vbbFile">The vbb file.</param>
        /// <param name="vboxType">The VBOX type.</param>
        /// <param name="data">The data.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="index">The data index.</param>
        /// <param name="oldIndex">The previous data index.</param>
        /// <param name="timechannel">The true time.</param>
        /// <param name="oldTimechannel">The previous true time.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The previous distance.</param>
        /// <returns>True if the condition has been met.</returns>
        public bool Evaluate(
            VbbFile vbbFile,
            VBoxType vboxType,
            Dictionary<int, List<byte[]>> data,
            int index,
            int oldIndex,
            double utcTime,
            double oldUtcTime,
            double distance,
            double oldDistance,
            AccelerationState acccelerationState,
            double maximumEventTime,
            double sampleRateHz,
            bool isFirstPass = false)
        {
            // As above, this overload always reports the condition as met and sets no event time.
            return true;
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
        public bool Evaluate(
       VBoxType vboxType,
       VbbFile vbb,
       ChannelGroupDefinition group,
       (int, VbbFile.RecordEnumerator) groupData,
       AccelerationState accelerationState,
       double maximumEventTime,
       double gpsSampleRateHz,
        double distance,
        double oldDistance,
        bool isFirstPass = false)
        {
            // This overload likewise always returns true and does not read or clear
            // EndOfSessionReached.
            return true;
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
            // There is no delay timer here, so NaN is always reported.
            get { return double.NaN; }
        }

        /// <summary>
        /// Gets a unique description for the condition type.
        /// </summary>
        /// <value>The unique description.</value>
        public string Description { get; private set; }

        public int EventTimePriority { get; set; }

        /// <summary>
        /// Always false; the event time built below already folds the day count into the value.
        /// </summary>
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

        public void SetInitialValue(VbbFile vbbFile, List<byte[]> data, List<byte[]> oldData, double utcTime, double oldUtcTime, double distance,
         double oldDistance, double eventTime)
        {

        }
        public void SetInitialValue(VbbFile vbb, ChannelGroupDefinition gpsGroup, (int, VbbFile.RecordEnumerator) gpsGroupData, ChannelGroupDefinition group,
          (int, VbbFile.RecordEnumerator) groupData, double distance, double oldDistance, double eventTime)
        {

        }

        public void SetTestStartTime(double testStartTime, int daycount)
        {

        }

        public void SetEndSpeedValue()
        {

        }

        public bool Equals(IEvaluatesToBoolean other)
        {
            // Any two EndOfSessionCondition instances count as equal, whatever their flag or event
            // time.
            return other is EndOfSessionCondition;
        }

        public Melmevo.DataSource.TimeSeconds EventTime { get; private set; }

        public bool IsOutsideToleranceCondition { get; private set; }

        public BrakeTriggerEventType BrakeTriggerEvent { get; private set; }

        public bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor,
            ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups,
            List<(int, GroupRecord, List<(int, List<GroupRecord>)>)> sampleRecords, int currentIndex, double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {

            // If the stop test button clicked.
            if (EndOfSessionReached)
            {
                // Builds the event time in units of 1/10000 s with the day count folded in, for
                // example day 2 and time 360000 give 2 * 86400 * 10000 + 360000 = 1728360000.
                EventTime = (TimeSeconds)(gpsGroup.GetDayCount(gpsGroup.Current.Item1) * 86400d * 10000d + gpsGroup.Current.Item2);

                // Consumed once, as in the sample-based overload, so repeated evaluations after a
                // single stop request return false.
                EndOfSessionReached = false;

                return true;
            }

            return false;
        }

        public void SetInitialValue(VbbFile vbb, ChannelGroupDefinition gpsGroup, List<ChannelGroupDefinition> canGroups, List<(int gpsIndex, GroupRecord gpsGroupRecord, List<(int group, List<GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime)
        {
        }
    }
}
