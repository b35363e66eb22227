using System;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.TestConditions
{    
    /// <summary>
    /// PDA99316 - Test NOT OR Condition, met when none of the TestConditions are met
    /// </summary>
    public class NotOrCondition : OrCondition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testConditions">Collection of conditions to be tested</param>
        public NotOrCondition(Collection<IEvaluatesToBoolean> testConditions) : base(testConditions) { }

        /// <summary>
        /// Constructor
        /// </summary>
        protected internal NotOrCondition()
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
        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, Double utcTime, Double oldUtcTime, Double distance, Double oldDistance, Double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            // Delegates with no acceleration state and a NaN maximum event time, so the child
            // conditions get no upper bound on their event time.
            return (Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, null, Double.NaN, sampleRateHz, dayCount, oldDayCount));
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
        /// <param name="accelerationState">The current acceleration state</param>
        /// <param name="maximumEventTime">The highest time for this event type</param>
        /// <param name="sampleRateHz">Sample rate of the data</param>
        /// <param name="dayCount">The day count for the trace</param>
        /// <param name="oldDayCount">The old day count for the trace</param>
        /// <param name="isFirstPass">flag to indicate if it's the first pass through test conditions</param>
        /// <returns>True if the conditions are met</returns>
        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, Double utcTime, Double oldUtcTime, Double distance, Double oldDistance, AccelerationState accelerationState, Double maximumEventTime, Double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false)
        {
            // Starts as met and becomes false the first time a child evaluates true, so an empty
            // TestConditions collection counts as met.
            bool metResult = true;
            double eventTime = Double.NaN;
            bool occurredOnPreviousDay = false;
            int? eventTimePriority = null;
            // Every child is evaluated even after one is met, so each child still updates its own
            // state on every sample.
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                // Only children that are not met add to the event time; a met child just clears
                // the result.
                if (!condition.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, accelerationState, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass))
                {
                    // Test conditions may be resolving to a day before the lap, but should still be used in preference
                    if ((eventTime.Equals(Double.NaN) || condition.EventTime < eventTime
                                                           // Test conditions which occurred on a previous day always take precedence
                                                           || (condition.EventOccurredOnPreviousDay && !occurredOnPreviousDay))
                        || (eventTimePriority.HasValue && (eventTimePriority.Value < condition.EventTimePriority)))
                    {
                        // The chosen child's time, priority and previous-day flag are copied
                        // together, so all three always come from the same child.
                        eventTime = condition.EventTime;
                        eventTimePriority = condition.EventTimePriority;
                        occurredOnPreviousDay = condition.EventOccurredOnPreviousDay;
                    }                    
                }
                else
                {
                    metResult = false;
                    // Set here only in the loop; the assignment after the loop overwrites it
                    // either way.
                    EventOccurredOnPreviousDay = false;
                }
            }

            // NaN when every child was met, since no child then supplied a time.
            EventTime = eventTime; //Latest time
            EventOccurredOnPreviousDay = occurredOnPreviousDay;

            // True only when no child evaluated true.
            return metResult;
        }
    }
}
