/*
 * Combines child conditions with a NOT-AND style rule on the Sample path: the evaluation succeeds
 * when at most one child passes. EventTime is taken from the earliest qualifying child time rather
 * than the latest. The memory-mapped VBB overload is not overridden, so calls through it run
 * AndCondition's logic.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;

namespace Melmevo.TestConditions
{
    public class NotAndCondition : AndCondition
    {
        public NotAndCondition(Collection<IEvaluatesToBoolean> testConditions) : base(testConditions)
        {
        }

        protected internal NotAndCondition()
        {
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount, false);
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, AccelerationState accelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false)
        {
            double bestEventTime = double.NaN;
            bool isValidEvent = true;
            int calculateNotConditionCount = 0;

            bool eventOccurredOnPreviousDay = false;
            int? bestEventTimePriority = null;
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (!condition.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, accelerationState, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass))
                {
                    double eventTime = condition.EventTime;
                    bool setEvent = bestEventTimePriority.HasValue && bestEventTimePriority.Value < condition.EventTimePriority;
                    // For a failing child, the current best is replaced when it is still NaN, when
                    // this time is earlier, when this child's event was on the previous day and
                    // the best's was not, or when this child's priority is strictly higher.
                    if ((bestEventTime != bestEventTime || eventTime < bestEventTime || (condition.EventOccurredOnPreviousDay && !eventOccurredOnPreviousDay)) || setEvent)
                    {
                        bestEventTime = condition.EventTime;
                        bestEventTimePriority = condition.EventTimePriority;
                        eventOccurredOnPreviousDay = condition.EventOccurredOnPreviousDay;
                    }
                }
                else
                {
                    // The first passing child is tolerated and its time is still considered for
                    // the earliest time, without any priority update. A second passing child makes
                    // the result false. Example: false, true, false gives true; true, true, false
                    // gives false.
                    if (calculateNotConditionCount > 0)
                    {
                        isValidEvent = false;
                        EventOccurredOnPreviousDay = false;
                    }
                    else
                    {
                        double eventTime = condition.EventTime;
                        if (bestEventTime != bestEventTime
                            || eventTime < bestEventTime || (condition.EventOccurredOnPreviousDay && !eventOccurredOnPreviousDay))
                        {
                            bestEventTime = condition.EventTime;
                            eventOccurredOnPreviousDay = condition.EventOccurredOnPreviousDay;
                        }
                    }

                    calculateNotConditionCount++;
                }
            }

            // On success, EventTime is the earliest chosen time; an empty list succeeds with NaN.
            // This overload does not update InitialDelayConditionTriggerTime.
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

            return isValidEvent;
        }
    }
}
