/*
 * Combines child conditions with an exclusive OR: an evaluation succeeds only when exactly one
 * child passes. Both evaluation paths, Sample pairs and memory-mapped VBB records, evaluate every
 * child and count the passes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    public class ExclusiveOrCondition : Condition
    {
        public ExclusiveOrCondition(Collection<IEvaluatesToBoolean> testConditions) : base(testConditions)
        {
        }

        /// <summary>
        /// Builds an empty instance for Condition.ReadXml to fill from child XML elements.
        /// </summary>
        protected internal ExclusiveOrCondition()
        {
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            // Forwards with a null acceleration state, a NaN maximum event time and isFirstPass
            // false.
            return Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount, false);
        }

        public override bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, AccelerationState accelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false)
        {
            int satisfyconditions = 0;
            double bestEventTime = double.NaN;
            int? bestEventTimePriority = null;

            // All children are evaluated, with no early exit, so the count of passes is complete.
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime
            , distance, oldDistance, accelerationState, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass))
                {
                    satisfyconditions++;

                    // The first passing child is always taken, and a later one replaces it only
                    // with strictly higher priority. When the result is true, only one child
                    // passed, so EventTime is that child's time.
                    if (!bestEventTimePriority.HasValue || bestEventTimePriority.Value < condition.EventTimePriority)
                    {
                        bestEventTime = condition.EventTime;
                        bestEventTimePriority = condition.EventTimePriority;
                    }
                }
            }

            // Example: results false, true, false give true; true, true, false gives false; and no
            // passes, including an empty list, give false. On a false result EventTime is not
            // assigned.
            if (satisfyconditions == 1)
            {
                EventTime = bestEventTime;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor, VbbFile.ChannelGroupDefinition gpsGroup, List<VbbFile.ChannelGroupDefinition> canGroups,
            List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, List<(int group, List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords, int currentIndex,
                    double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {
            int satisfyconditions = 0;
            double bestEventTime = double.NaN;
            int? bestEventTimePriority = null;

            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition.Evaluate(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, accelerationState, maximumEventTime, distance, oldDistance, isFirstPass))
                {
                    satisfyconditions++;

                    if (!bestEventTimePriority.HasValue || bestEventTimePriority.Value < condition.EventTimePriority)
                    {
                        bestEventTime = condition.EventTime;
                        bestEventTimePriority = condition.EventTimePriority;
                    }
                }
            }

            if (satisfyconditions == 1)
            {
                EventTime = bestEventTime;
                return true;
            }
            else
                return false;
        }
    }
}
