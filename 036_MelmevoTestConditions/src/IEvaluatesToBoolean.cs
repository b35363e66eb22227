/*
 * Declares the contract for a test condition that is checked sample by sample and reports true
 * when met. Each Evaluate overload gets the current and previous data, UTC times and distances.
 * These come either as decoded Sample objects or as records read from a VBB file through a
 * memory-mapped accessor and an index into the record list. SetInitialValue takes the same two
 * input forms plus an eventTime argument. Implementations also expose the event time, delay
 * trigger time and flags, and can be compared for equality and serialized to XML.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    public interface IEvaluatesToBoolean : IXmlSerializable, IEquatable<IEvaluatesToBoolean>
    {
        TimeSeconds EventTime { get; }
        BrakeTriggerEventType BrakeTriggerEvent { get; }
        bool IsOutsideToleranceCondition { get; }
        bool IsZeroSpeedCondition { get; }
        TimeSeconds InitialDelayConditionTriggerTime { get; }
        string Description { get; }
        /// <summary>
        /// This is the only settable property in the contract, so callers assign it to each
        /// condition.
        /// </summary>
        int EventTimePriority { get; set; }
        bool EventOccurredOnPreviousDay { get; }

        void ClearInitialDelayConditionTriggerTime();
        void SetEndSpeedValue();
        void SetTestStartTime(double testStartTime, int dayCount);
        void SetInitialValue(Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, double eventTime);
        bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0);
        /// <summary>
        /// Extends the first overload with an acceleration state, a maximum event time and an
        /// isFirstPass flag, which defaults to false.
        /// </summary>
        bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, AccelerationState acccelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false);
        bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor, VbbFile.ChannelGroupDefinition gpsGroup, System.Collections.Generic.List<VbbFile.ChannelGroupDefinition> canGroups, System.Collections.Generic.List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, System.Collections.Generic.List<(int group, System.Collections.Generic.List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords, int currentIndex, double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false);
        void SetInitialValue(VbbFile vbb, VbbFile.ChannelGroupDefinition gpsGroup, System.Collections.Generic.List<VbbFile.ChannelGroupDefinition> canGroups, System.Collections.Generic.List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, System.Collections.Generic.List<(int group, System.Collections.Generic.List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime);
    }
}
