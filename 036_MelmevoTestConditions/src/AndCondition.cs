/*
 * Combines child conditions with a logical AND, for two input paths: pairs of Sample values, and
 * records read through a memory-mapped VBB view. Each Evaluate overload runs every child, which
 * refreshes that child's EventTime and InitialDelayConditionTriggerTime. It succeeds only if all
 * children succeed. On success EventTime comes from the passing children by a
 * latest-time-or-higher-priority rule; on failure it becomes NaN. InitialDelayConditionTriggerTime
 * is set to the largest non-NaN trigger time reported by any child, whether that child passed or
 * failed.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;

namespace Melmevo.TestConditions
{
    public class AndCondition : Condition
    {
        public AndCondition(Collection<IEvaluatesToBoolean> testConditions) : base(testConditions)
        {
        }

        /// <summary>
        /// Builds an empty AND for Condition.ReadXml, which creates the instance first and then
        /// fills TestConditions from the child XML elements.
        /// </summary>
        protected internal AndCondition()
        {
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            // Forwards to the longer overload with a null acceleration state, a NaN maximum event
            // time and isFirstPass false.
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount, false);
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, AccelerationState accelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false)
        {
            // bestEventTime starts as NaN. The self-comparison bestEventTime != bestEventTime
            // below is true only while it is still NaN, which lets the first passing child set it.
            double bestEventTime = double.NaN;
            double testInitialDelayTriggerTime = double.NaN;
            bool isValidEvent = true;
            bool eventOccurredOnPreviousDay = false;
            int? bestEventTimePriority = null;
            // Every child is evaluated even after one has failed, so each child keeps its own
            // EventTime and initial-delay state current for this sample.
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, accelerationState, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass))
                {
                    double eventTime = condition.EventTime;
                    // A passing child replaces the current best when the best is still NaN, when
                    // its time is later, when the best came from the previous day and this child's
                    // did not, or when its priority is strictly higher. Example: A passes at 10.5
                    // with priority 0, then B passes at 10.2 with priority 1; B wins on priority,
                    // giving 10.2. With both at priority 0, the later 10.5 stays.
                    bool setEvent = bestEventTimePriority.HasValue && bestEventTimePriority.Value < condition.EventTimePriority;
                    if ((bestEventTime != bestEventTime || eventTime > bestEventTime || (eventOccurredOnPreviousDay && !condition.EventOccurredOnPreviousDay)) || setEvent)
                    {
                        bestEventTime = condition.EventTime;
                        bestEventTimePriority = condition.EventTimePriority;
                        eventOccurredOnPreviousDay = condition.EventOccurredOnPreviousDay;
                    }
                }
                else
                {
                    isValidEvent = false;
                    EventOccurredOnPreviousDay = false;
                }

                // Only non-NaN trigger times count, and the largest across all children is kept.
                // Example: children reporting NaN, 3.0 and 2.5 give 3.0.
                if (condition.InitialDelayConditionTriggerTime == condition.InitialDelayConditionTriggerTime)
                {
                    if (testInitialDelayTriggerTime != testInitialDelayTriggerTime || condition.InitialDelayConditionTriggerTime > testInitialDelayTriggerTime)
                    {
                        testInitialDelayTriggerTime = condition.InitialDelayConditionTriggerTime;
                    }
                }
            }

            // With no children the loop never runs, so the result is true with EventTime NaN.
            if (isValidEvent)
            {
                EventTime = bestEventTime;
                EventOccurredOnPreviousDay = eventOccurredOnPreviousDay;
            }
            else
            {
                EventTime = double.NaN;
                EventOccurredOnPreviousDay = false;
            }

            InitialDelayConditionTriggerTime = testInitialDelayTriggerTime;
            return isValidEvent;
        }

        /// <summary>
        /// Unlike the overload above, this one does not track previous-day events.
        /// </summary>
        public override bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor, VbbFile.ChannelGroupDefinition gpsGroup, List<VbbFile.ChannelGroupDefinition> canGroups, List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, List<(int group, List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords
            , int currentIndex
            , double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {
            bool isValidEvent = true;
            double bestEventTime = double.NaN;
            double testInitialDelayTriggerTime = double.NaN;
            int? bestEventTimePriority = null;
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition.Evaluate(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, accelerationState, maximumEventTime, distance, oldDistance, isFirstPass))
                {
                    double eventTime = condition.EventTime;
                    bool setEvent = bestEventTimePriority.HasValue && bestEventTimePriority.Value < condition.EventTimePriority;
                    // The same replacement rule as the Sample overload, without the previous-day
                    // test: a NaN best, a later time or a strictly higher priority replaces it.
                    if (bestEventTime != bestEventTime || eventTime > bestEventTime || setEvent)
                    {
                        bestEventTime = condition.EventTime;
                        bestEventTimePriority = condition.EventTimePriority;
                    }
                }
                else
                {
                    isValidEvent = false;
                }

                if (condition.InitialDelayConditionTriggerTime == condition.InitialDelayConditionTriggerTime)
                {
                    if (testInitialDelayTriggerTime != testInitialDelayTriggerTime || condition.InitialDelayConditionTriggerTime > testInitialDelayTriggerTime)
                    {
                        testInitialDelayTriggerTime = condition.InitialDelayConditionTriggerTime;
                    }
                }
            }

            if (isValidEvent)
            {
                EventTime = bestEventTime;
            }
            else
            {
                EventTime = double.NaN;
            }

            InitialDelayConditionTriggerTime = testInitialDelayTriggerTime;
            return isValidEvent;
        }
    }
}
