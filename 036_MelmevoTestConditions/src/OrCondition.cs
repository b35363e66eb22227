using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// PDA99316 - Test OR Condition, met when any of the TestConditions are met
    /// </summary>
    public class OrCondition : Condition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testConditions">Collection of conditions to be tested</param>
        public OrCondition(Collection<IEvaluatesToBoolean> testConditions) : base(testConditions) { }

        /// <summary>
        /// Constructor
        /// </summary>
        protected internal OrCondition()
        {
        }

        /// <summary>
        /// Evaluates the conditions
        /// </summary>
        /// <param name="vboxType">The vbox type </param>
        /// <param name="data">Current sample record being evaluated</param>
        /// <param name="oldData">Last sample record evaluated</param>
        /// <param name="utcTime">UTC time of the sample record being evaluated, taking into account rollover etc</param>
        /// <param name="oldUtcTime">UTC time of the last sample record evaluated, taking into account rollover etc</param>
        /// <param name="distance">Converted distance</param>
        /// <param name="oldDistance">Last sample records converted distance</param>
        /// <param name="sampleRateHz">Sample rate of the data</param>
        /// <param name="dayCount">The day count for the trace</param>
        /// <param name="oldDayCount">The old day count for the trace</param>
        /// <returns>True if the conditions are met</returns>
        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, Double utcTime, Double oldUtcTime, Double distance, Double oldDistance,
            Double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            // Delegates with a null acceleration state and a NaN maximum event time.
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, null, Double.NaN, sampleRateHz, dayCount, oldDayCount);
        }

        /// <summary>
        /// Evaluates the conditions
        /// </summary>
        /// <param name="vboxType">The vbox type </param>
        /// <param name="data">Current sample record being evaluated</param>
        /// <param name="oldData">Last sample record evaluated</param>
        /// <param name="utcTime">UTC time of the sample record being evaluated, taking into account rollover etc</param>
        /// <param name="oldUtcTime">UTC time of the last sample record evaluated, taking into account rollover etc</param>
        /// <param name="distance">Converted distance</param>
        /// <param name="oldDistance">Last sample records converted distance</param>
        /// <param name="accelerationState">The acceleration state of the test</param>
        /// <param name="maximumEventTime">The highest time for this test type</param>
        /// <param name="sampleRateHz">Sample rate of the data</param>
        /// <param name="dayCount">The day count for the trace</param>
        /// <param name="oldDayCount">The old day count for the trace</param>
        /// <param name="isFirstPass">flag to indicate if it's the first pass through test conditions</param>
        /// <returns>True if the conditions are met</returns>
        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, Double utcTime, Double oldUtcTime, Double distance, Double oldDistance, AccelerationState accelerationState,
            Double maximumEventTime, Double sampleRateHz, int dayCount = 0,
            int oldDayCount = 0,
            bool isFirstPass = false)
        {
            // Starts false, so an empty TestConditions collection is never met.
            bool result = false;
            double eventTime = Double.NaN, initialDelayEventTime = Double.NaN;
            bool eventOccurredOnPreviousDay = false;
            int? eventTimePriority = null;
            // The loop does not stop at the first met child: every child is evaluated so each one
            // updates its own event and delay times.
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                // Any met child makes the whole condition met; the remaining checks only choose
                // which child's event time to report.
                if (condition.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, accelerationState, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass))
                {
                    result = true;
                    // Test conditions may be resolving to a day before the lap, but should still be used in preference
                    if ((eventTime.Equals(Double.NaN) || condition.EventTime < eventTime
                                                           // Test conditions which occurred on a previous day always take precedence
                                                           || (condition.EventOccurredOnPreviousDay && !eventOccurredOnPreviousDay))
                        || (eventTimePriority.HasValue && (eventTimePriority.Value < condition.EventTimePriority)))
                    {

                        // Time, priority and previous-day flag are copied together, so the three
                        // reported values always come from one child.
                        eventTime = condition.EventTime;                        
                        eventTimePriority = condition.EventTimePriority;
                        eventOccurredOnPreviousDay = condition.EventOccurredOnPreviousDay;
                    }                    
                }
                // The initial delay trigger time is gathered from every child whether met or not,
                // and NaN values are skipped.
                if (!condition.InitialDelayConditionTriggerTime.Equals(double.NaN))
                {
                    // Unlike the event time, the largest initial delay trigger time is kept. For
                    // example, children with 1.2 and 3.4 give 3.4.
                    if (initialDelayEventTime.Equals(double.NaN) || condition.InitialDelayConditionTriggerTime > initialDelayEventTime)
                    {
                        initialDelayEventTime = condition.InitialDelayConditionTriggerTime;
                    }
                }
            }

            // Stays NaN when no child reported an initial delay trigger time.
            InitialDelayConditionTriggerTime = initialDelayEventTime;
            // NaN when no child was met.
            EventTime = eventTime; //Latest time
            EventOccurredOnPreviousDay = eventOccurredOnPreviousDay;

            return result;
        }

        /// <summary>
        /// Determines if any test condition has been met and with the highest event time
        /// Always returns the result for the test condition with the highest event time
        /// </summary>
        /// <param name="vboxType">The vbox type </param>
        /// <param name="vbb">The vbb calibration file</param>
        /// <param name="accessor">The accessor used when getting the value of the channel that the test condition is based on</param>
        /// <param name="gpsGroup">Definition of the gps group</param>
        /// <param name="canGroups">Definitions of the can groups</param>
        /// <param name="sampleRecords">The containing details about all of the groups at the same time code</param>
        /// <param name="currentIndex">Index of the current record, some channels and maths channels sample data dependent on values from a previous sample</param>
        /// <param name="gpsSampleRateHz">Sample rate of the gps group</param>
        /// <param name="accelerationState">The acceleration state of the test</param>
        /// <param name="maximumEventTime">The highest time for this test type</param>
        /// <param name="distance">Converted distance</param>
        /// <param name="oldDistance">Last sample records converted distance</param>
        /// <param name="isFirstPass">flag to indicate if it's the first pass through test conditions</param>
        /// <returns></returns>
        public override bool Evaluate(VBoxType vboxType,
                               VbbFile vbb,
                               MemoryMappedViewAccessor accessor,
                               ChannelGroupDefinition gpsGroup,
                               List<ChannelGroupDefinition> canGroups,
                               List<(int gpsIndex, GroupRecord gpsGroupRecord, List<(int group, List<GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords,
                               int currentIndex,
                               double gpsSampleRateHz,
                               AccelerationState accelerationState,
                               double maximumEventTime,
                               double distance,
                               double oldDistance,
                               bool isFirstPass = false)
        {
            // Same selection as the sample-based overload, except there is no previous-day rule
            // and EventOccurredOnPreviousDay is never set here.
            bool result = false;
            double eventTime = Double.NaN, initialDelayEventTime = Double.NaN;
            int? eventTimePriority = null;
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition.Evaluate(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, accelerationState, maximumEventTime, distance, oldDistance,
                isFirstPass))
                {
                    result = true;
                    // Keeps the earliest time unless a child with a higher priority than the
                    // current choice comes along.
                    if ((eventTime.Equals(Double.NaN) || condition.EventTime < eventTime)
                        || (eventTimePriority.HasValue && (eventTimePriority.Value < condition.EventTimePriority)))
                    {
                        eventTime = condition.EventTime;
                        eventTimePriority = condition.EventTimePriority;
                    }                    
                }
                // Keeps the largest non-NaN initial delay trigger time across all children, met or
                // not.
                if (!condition.InitialDelayConditionTriggerTime.Equals(double.NaN))
                {
                    if (initialDelayEventTime.Equals(double.NaN) || condition.InitialDelayConditionTriggerTime > initialDelayEventTime)
                    {
                        initialDelayEventTime = condition.InitialDelayConditionTriggerTime;
                    }
                }
            }
            // Both values are assigned on every call, so results from an earlier sample never
            // carry over.
            InitialDelayConditionTriggerTime = initialDelayEventTime;
            EventTime = eventTime; //Latest time
                        
            return result;
        }
    }
}
