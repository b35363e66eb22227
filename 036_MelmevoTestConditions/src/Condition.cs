/*
 * Serves as the abstract base for composite conditions that hold a list of child
 * IEvaluatesToBoolean objects and leave how they are combined to the subclass Evaluate overloads.
 * Read-only properties such as the brake trigger, description, priority and the zero-speed and
 * roll-out flags are built by walking the children, recursing into nested Condition objects. Setup
 * calls such as SetTestStartTime, SetInitialValue and ClearInitialDelayConditionTriggerTime are
 * passed on to every child. XML serialization writes each child as an element named by its full
 * type name, and ReadXml rebuilds children by matching those same names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    public abstract partial class Condition : ICondition
    {
        #region Fields

        /// <summary>
        /// Priority reported only when there are no children; otherwise the children's maximum is
        /// used.
        /// </summary>
        int eventTimePriority;

        #endregion

        public abstract bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0);

        public abstract bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime
            , double distance, double oldDistance, AccelerationState accelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false);

        public abstract bool Evaluate(VBoxType vboxType, VbbFile vbb, MemoryMappedViewAccessor accessor, VbbFile.ChannelGroupDefinition gpsGroup, List<VbbFile.ChannelGroupDefinition> canGroups, List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, List<(int group, List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords
            , int currentIndex
                    , double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false);

        #region ICondition

        public BrakeTriggerEventType BrakeTriggerEvent
        {
            get
            {
                // Once the result is TriggerEventTime it sticks; otherwise the last child that is
                // not None wins. Example: children giving X, TriggerEventTime and Y (X and Y
                // neither None nor TriggerEventTime) yield TriggerEventTime, while children giving
                // X and then Y yield Y.
                BrakeTriggerEventType brakeTriggerEvent = BrakeTriggerEventType.None;

                foreach (IEvaluatesToBoolean condition in TestConditions.Where(c => c.BrakeTriggerEvent != BrakeTriggerEventType.None))
                {
                    if (brakeTriggerEvent != BrakeTriggerEventType.TriggerEventTime)
                    {
                        brakeTriggerEvent = condition.BrakeTriggerEvent;
                    }
                }

                return brakeTriggerEvent;
            }
        }

        public string Description
        {
            get
            {
                List<string> descriptions = new List<string>(TestConditions.Count);
                // Children with a null or empty description are skipped, so no empty entries
                // appear between separators.
                foreach (IEvaluatesToBoolean testCondition in TestConditions.Where(tc => !String.IsNullOrEmpty(tc.Description)))
                {
                    descriptions.Add(testCondition.Description);
                }

                // Uses the current culture's list separator, so the text depends on the thread
                // culture.
                return String.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, descriptions);
            }
        }

        public TimeSeconds EventTime { get; protected set; }

        /// <summary>
        /// NaN means no trigger time has been recorded; ClearInitialDelayConditionTriggerTime
        /// restores this value.
        /// </summary>
        TimeSeconds initialDelayConditionTriggerTime = double.NaN;
        public TimeSeconds InitialDelayConditionTriggerTime
        {
            get => initialDelayConditionTriggerTime;
            protected internal set => initialDelayConditionTriggerTime = value;
        }

        public bool IsOutsideToleranceCondition
        {
            get
            {
                bool result = false;
                // True as soon as any direct child reports itself as an outside-tolerance
                // condition.
                foreach (IEvaluatesToBoolean testCondition in TestConditions.Where(c => c.IsOutsideToleranceCondition))
                {
                    result = true;
                    break;
                }

                return result;
            }
        }

        /// <summary>
        /// The public flag discards the GreaterThanOrEqual indicator that the private helper also
        /// reports.
        /// </summary>
        public bool IsZeroSpeedCondition => IsZeroSpeed(out bool greaterOrEqualToZeroCondition);

        /// <summary>
        /// Finds the first child that counts as zero-speed, either a TestCondition with that flag
        /// or a nested Condition found by recursion. The out value tells whether the matched
        /// condition uses a GreaterThanOrEqual trigger.
        /// </summary>
        bool IsZeroSpeed(out bool greaterOrEqualToZeroCondition)
        {
            greaterOrEqualToZeroCondition = false;
            foreach (IEvaluatesToBoolean testCondition in TestConditions)
            {
                bool isZeroSpeedCondition = false;
                if (testCondition is TestCondition)
                {
                    isZeroSpeedCondition = ((TestCondition)testCondition).IsZeroSpeedCondition;
                    if (isZeroSpeedCondition)
                    {
                        greaterOrEqualToZeroCondition = ((TestCondition)testCondition).Condition == TriggerCondition.GreaterThanOrEqual;
                    }
                }
                else if (testCondition is Condition)
                {
                    isZeroSpeedCondition = ((Condition)testCondition).IsZeroSpeed(out greaterOrEqualToZeroCondition);
                }

                if (isZeroSpeedCondition)
                {
                    // Inside an AND (including NotAndCondition, which derives from it) with more
                    // than one child, a zero-speed child with a GreaterThanOrEqual trigger is
                    // ignored and the search moves on. The same child in a single-child AND, or
                    // under an OR, still counts.
                    if (greaterOrEqualToZeroCondition && this is AndCondition && TestConditions.Count > 1)
                    {
                        isZeroSpeedCondition = false;
                    }
                }

                if (isZeroSpeedCondition) return true;
            }

            return false;
        }

        public bool IsOneFootRollOutCondition
        {
            get
            {
                bool result = false;
                foreach (IEvaluatesToBoolean testCondition in TestConditions)
                {
                    result = false;
                    // Only TestCondition and nested Condition children can report a roll-out;
                    // children of any other type count as false.
                    if (testCondition is TestCondition)
                    {
                        result = ((TestCondition)testCondition).IsOneFootRollOutCondition;
                    }
                    else if (testCondition is Condition)
                    {
                        result = ((Condition)testCondition).IsOneFootRollOutCondition;
                    }

                    if (result) return true;
                }

                return false;
            }
        }

        public int EventTimePriority
        {
            // With children present, the maximum child priority is returned and the stored field
            // is ignored. Example: children with priorities 0, 2 and 1 give 2.
            get => TestConditions == null || TestConditions.Count == 0
                    ? eventTimePriority
                    : TestConditions.Max(c => c.EventTimePriority);
            set => eventTimePriority = value;
        }

        public Collection<IEvaluatesToBoolean> TestConditions { get; private set; }

        public bool EventOccurredOnPreviousDay { get; protected set; }

        public void ClearInitialDelayConditionTriggerTime()
        {
            // Clears this level first and then every child, so nested composites are reset at
            // every depth.
            InitialDelayConditionTriggerTime = double.NaN;

            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                condition.ClearInitialDelayConditionTriggerTime();
            }
        }

        public void SetEndSpeedValue()
        {
            if (TestConditions != null)
            {
                // Only children that report a zero-speed condition are passed the call. For nested
                // composites this uses their own IsZeroSpeedCondition, including the AND rule
                // above.
                foreach (IEvaluatesToBoolean condition in TestConditions.Where(i => i.IsZeroSpeedCondition))
                {
                    condition.SetEndSpeedValue();
                }
            }
        }

        public void SetInitialValue(Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, double eventTime)
        {
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                condition.SetInitialValue(data, oldData, utcTime, oldUtcTime, distance, oldDistance, eventTime);
            }
        }

        public void SetTestStartTime(double testStartTime, int dayCount)
        {
            // Resets this composite's EventTime to NaN before the children get the new start time.
            // Null entries in the list are skipped.
            EventTime = double.NaN;

            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                if (condition == null)
                {
                    continue;
                }

                condition.SetTestStartTime(testStartTime, dayCount);
            }
        }

        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Moves from this condition's own start element onto its first child node; the loop
            // then reads child elements until it reaches a node that is not an element, normally
            // this element's end tag.
            reader.MoveToContent();
            reader.Read();
            while (reader.MoveToContent() == System.Xml.XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    // Element names are full type names, matching what WriteXml writes through
                    // GetType().ToString().
                    case "Melmevo.TestConditions.TestCondition":
                    {
                        TestCondition child = new TestCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    case "Melmevo.TestConditions.AndCondition":
                    {
                        AndCondition child = new AndCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    case "Melmevo.TestConditions.NotAndCondition":
                    {
                        NotAndCondition child = new NotAndCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    case "Melmevo.TestConditions.OrCondition":
                    {
                        OrCondition child = new OrCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    case "Melmevo.TestConditions.NotOrCondition":
                    {
                        NotOrCondition child = new NotOrCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    case "Melmevo.TestConditions.ExclusiveOrCondition":
                    {
                        ExclusiveOrCondition child = new ExclusiveOrCondition();
                        child.ReadXml(reader);
                        TestConditions.Add(child);
                        break;
                    }
                    default:
                        break;
                }

                // A nested Condition's ReadXml returns positioned on its own end element, and this
                // Read steps past it to the next sibling.
                reader.Read();
            }
        }

        /// <summary>
        /// Writes one element per child, named by the child's runtime type and with the child
        /// writing its own content, so ReadXml can recreate the same concrete types.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (TestConditions != null)
            {
                foreach (IEvaluatesToBoolean testCondition in TestConditions)
                {
                    writer.WriteStartElement(testCondition.GetType().ToString());
                    testCondition.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Equal only when the other object is a Condition of the exact same runtime type with the
        /// same number of children, and each child equals the child at the same position. The order
        /// of children therefore matters.
        /// </summary>
        public bool Equals(IEvaluatesToBoolean other)
        {
            bool result = true;
            Condition innerObject = other as Condition;

            if (innerObject == null || GetType() != innerObject.GetType()
                || TestConditions.Count != innerObject.TestConditions.Count)
            {
                return false;
            }

            for (int i = 0; i < TestConditions.Count; i++)
            {
                if (!TestConditions[i].Equals(innerObject.TestConditions[i]))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        #endregion

        protected internal Condition() : this(null)
        {
        }

        protected Condition(Collection<IEvaluatesToBoolean> testConditions)
        {
            // A null argument gives an empty collection, so TestConditions is never null after
            // construction. EventTime starts as NaN until an evaluation succeeds.
            TestConditions = testConditions == null ? new Collection<IEvaluatesToBoolean>() : new Collection<IEvaluatesToBoolean>(testConditions);
            EventTime = double.NaN;
        }

        public void SetInitialValue(VbbFile vbb, VbbFile.ChannelGroupDefinition gpsGroup, List<VbbFile.ChannelGroupDefinition> canGroups, List<(int gpsIndex, VbbFile.GroupRecord gpsGroupRecord, List<(int group, List<VbbFile.GroupRecord> canGroupRecord)> canGroupRecords)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime)
        {
            // The VBB counterpart of SetInitialValue, passed unchanged to each child.
            foreach (IEvaluatesToBoolean condition in TestConditions)
            {
                condition.SetInitialValue(vbb, gpsGroup, canGroups, sampleRecords, currentIndex, distance, oldDistance, eventTime);
            }
        }
    }
}
