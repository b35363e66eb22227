using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.LapTiming;

namespace Melmevo.TestConditions
{
    public class TestCondition : IEvaluatesToBoolean, IXmlSerializable, IEquatable<IEvaluatesToBoolean>
    {
        #region fields

        private int? eventTimePriority = null;
        private AccelerationType acceleration = AccelerationType.Any;
        private TimeSeconds initialDelayConditionTriggerTime = (TimeSeconds)double.NaN;
        private TimeSeconds eventTime = (TimeSeconds)double.NaN;
        private Dictionary<string, (double, double)> lastNonNaNOldValueOfcanChannel = new Dictionary<string, (double, double)>();

        #endregion fields

        #region constructor

        internal TestCondition()
        {
            this.InterpolateValues = true;
            this.InitialTrueTime = (TimeSeconds)double.NaN;
            this.DelayConditionTriggerTime = (TimeSeconds)double.NaN;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger that uses a split type
        /// </summary>
        ///<param name="splitType">Type of split.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(SplitType splitType, bool interpolateValues = true)
        {
            // The gate-time history is cleared so that a new split condition does not see earlier
            // crossings.
            this.Initialize(splitType, TriggerCondition.Equal, 0, 0, false, interpolateValues);
            BasePoint.ResetOldGateTimes();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        ///  Initializes an event trigger that uses a <see cref="ConditionType"/>
        /// </summary>
        /// <param name="condition">Condition type</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(ConditionType condition, bool interpolateValues = true)
            : this(condition, interpolateValues, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger that uses a <see cref="Melmevo.TestConditions.AccelerationType"/>.
        /// Speed value always greater than 0.
        /// </summary>
        /// <remarks>Used in Velocity/Consumption Tests to set the extra event trigger conditions.</remarks>
        /// <param name="acceleration">Type of acceleration</param>
        /// <param name="condition">Trigger condition.</param>
        /// <param name="value">Test value.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(
            AccelerationType acceleration,
            TriggerCondition condition,
            double value,
            bool interpolateValues = true)
            : this(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), condition, value, interpolateValues)
        {
            // A zero speed value ignores the acceleration type, so the condition matches any
            // acceleration.
            if (value != 0.0)
            {
                this.acceleration = acceleration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger that uses a <see cref="Melmevo.TestConditions.AccelerationType"/>
        /// </summary>
        /// <remarks>Used in Braking Test and Velocity/Consumption Tests to set the end of acceleration point.</remarks>
        /// <param name="acceleration">Acceleration type.</param>
        public TestCondition(AccelerationType acceleration)
        {
            this.acceleration = acceleration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger that uses a <see cref="Melmevo.DataSource.SplitType"/> and <see cref="Melmevo.DataSource.SplitPoint"/>.
        /// </summary>
        /// <param name="splitType">Type of split.</param>
        /// <param name="gateWidth">Gate width.</param>
        /// <param name="splits">List of split points.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(SplitType splitType, DistanceMetres gateWidth, List<SplitPoint> splits, bool interpolateValues = true)
        {
            this.Initialize(splitType, TriggerCondition.Equal, 0, 0, false, interpolateValues);
            this.GateWidthMetres = (double)gateWidth;

            if (splits != null)
            {
                // The list is copied so that later changes to the caller's list do not change the
                // gates. A LapTiming instance is only created when custom splits are supplied.
                this.Splits = new List<SplitPoint>(splits);
                this.LapTiming = new LapTiming.LapTiming();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger for a channel.
        /// </summary>
        /// <param name="channel">Channel to monitor.</param>
        /// <param name="condition">Trigger condition.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(MelmevoChannel channel, TriggerCondition condition, bool interpolateValues = true)
            : this(channel, condition, 0, interpolateValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class
        /// Trigger value is auto-incremented. Distance between values determined by <paramref name="value"/>.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="value">Value.</param>
        /// <param name="autoIncrementValue">If set to <c>true</c> auto increment value.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(MelmevoChannel channel, double value, bool autoIncrementValue, bool interpolateValues = true)
            : this(channel, TriggerCondition.Equal, value, 0, autoIncrementValue, interpolateValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger for a channel.
        /// </summary>
        /// <param name="channel">Channel to monitor.</param>
        /// <param name="condition">Trigger condition.</param>
        /// <param name="value">Trigger value.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(MelmevoChannel channel, TriggerCondition condition, double value, bool interpolateValues = true)
            : this(channel, condition, value, 0, false, interpolateValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger for a channel.
        /// </summary>
        /// <param name="channel">Channel to monitor.</param>
        /// <param name="condition">Trigger condition.</param>
        /// <param name="value">Trigger value.</param>
        /// <param name="timeBeforeTrue">Time condition must be true before recording event.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        public TestCondition(MelmevoChannel channel, TriggerCondition condition, double value, TimeSeconds timeBeforeTrue, bool interpolateValues = true)
            : this(channel, condition, value, timeBeforeTrue, false, interpolateValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger that uses a <see cref="Melmevo.TestConditions.ConditionType"/> or a <see cref="Melmevo.DataSource.MelmevoChannel" />
        /// </summary>
        /// <param name="condition">Condition type.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        /// <param name="values">Additional Trigger Values.</param>
        private TestCondition(ConditionType condition, bool interpolateValues = true, params object[] values)
        {
            // Only EndOfAcceleration is accepted here, and it must come with no extra values. Any
            // other condition type throws.
            switch (condition)
            {
                case ConditionType.EndOfAcceleration:
                    {
                        if (values != null)
                        {
                            throw new ArgumentException("Unexpected argument, values should be null.", "values");
                        }

                        break;
                    }

                default:
                    {
                        throw new ArgumentException("Unhandled ConditionType", "condition");
                    }
            }

            this.Initialize(condition, TriggerCondition.Equal, 0, 0, false, interpolateValues);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Melmevo.TestConditions.TestCondition"/> class.
        /// Initializes an event trigger for a channel.
        /// </summary>
        /// <param name="channel">Channel to monitor.</param>
        /// <param name="condition">Trigger condition.</param>
        /// <param name="value">Trigger value.</param>
        /// <param name="timeBeforeTrue">Time condition must be true before recording event.</param>
        /// <param name="autoIncrementValue">If set to <c>true</c> auto increment value.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        private TestCondition(MelmevoChannel channel, TriggerCondition condition, double value, TimeSeconds timeBeforeTrue, bool autoIncrementValue, bool interpolateValues = true)
        {
            // An EndOfAcceleration channel is turned into a ConditionType source, so it is
            // evaluated through EvaluateCondition rather than as channel data.
            if (channel.StandardChannel == VBoxChannel.EndOfAcceleration)
            {
                this.Initialize(ConditionType.EndOfAcceleration, TriggerCondition.Equal, 0, 0, false, interpolateValues);
            }
            else
            {
                this.Initialize(channel, condition, value, timeBeforeTrue, autoIncrementValue, interpolateValues);
            }
        }

        public TestCondition(MelmevoDataFile.VbbFile.IChannelDefinition channel, TriggerCondition condition, bool interpolateValues = true) : this(channel, condition, 0, interpolateValues)
        {
        }

        public TestCondition(MelmevoDataFile.VbbFile.IChannelDefinition channel, double value, bool autoIncrementValue, bool interpolateValues = true) : this(channel, TriggerCondition.Equal, value, 0, autoIncrementValue, interpolateValues)
        {
        }

        public TestCondition(MelmevoDataFile.VbbFile.IChannelDefinition channel, TriggerCondition condition, double value, bool interpolateValues = true) : this(channel, condition, value, 0, false, interpolateValues)
        {
        }

        public TestCondition(MelmevoDataFile.VbbFile.IChannelDefinition channel, TriggerCondition condition, double value, TimeSeconds timeBeforeTrue, bool interpolateValues = true) : this(channel, condition, value, timeBeforeTrue, false, interpolateValues)
        {
        }

        private TestCondition(MelmevoDataFile.VbbFile.IChannelDefinition channel, TriggerCondition condition, double value, TimeSeconds timeBeforeTrue, bool autoIncrementValue, bool interpolateValues = true)
        {
            this.Initialize(channel, condition, value, timeBeforeTrue, autoIncrementValue, interpolateValues);
        }

        #endregion constructor

        #region property

        /// <summary>
        /// Gets the acceleration type.
        /// </summary>
        /// <value>The acceleration type.</value>
        public AccelerationType Acceleration
        {
            get => acceleration;
            private set => acceleration = value;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Melmevo.TestConditions.TestCondition"/>
        /// auto increment <see cref="Melmevo.TestConditions.TestCondition.Value"/>
        /// </summary>
        /// <value><c>true</c> auto increment value; otherwise, <c>false</c>.</value>
        public bool AutoIncrementValue { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Melmevo.TestConditions.TestCondition"/>
        /// round <see cref="Melmevo.TestConditions.TestCondition.AutoIncrementValue"/> to nearest divisor.
        /// </summary>
        /// <value><c>true</c> round to nearest divisor; otherwise, <c>false</c>.</value>
        public bool RoundAutoIncrementValueToNearestDivisor { get; set; }

        /// <summary>
        /// Gets the brake trigger event.
        /// </summary>
        /// <value>The brake trigger event.</value>
        public BrakeTriggerEventType BrakeTriggerEvent { get; private set; }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <value>The condition.</value>
        public TriggerCondition Condition { get; private set; }

        /// <summary>
        /// Gets or sets the delay before raising condition.
        /// </summary>
        /// <value>The delay before raising condition.</value>
        public TimeSeconds DelayBeforeRaisingCondition { get; set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is an event that occurred on the day before the current day. Will check day
        /// count
        /// </summary>
        public bool EventOccurredOnPreviousDay { get; private set; }

        /// <summary>
        /// Gets the time the event occured.
        /// </summary>
        /// <value>The event time.</value>
        public TimeSeconds EventTime
        {
            get
            {
                return eventTime;
            }

            protected set
            {
                // EventTime only accepts a new value while either the new value or the stored one
                // is NaN, so a second trigger can't overwrite the first. Callers that want to
                // replace it set it to NaN first, as CheckAutoIncrementValues does.
                if (double.IsNaN(value) || double.IsNaN(eventTime))
                {
                    eventTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the priority of the trigger
        /// </summary>
        public int EventTimePriority
        {
            get
            {
                if (this.eventTimePriority == null)
                {
                    // Increasing and decreasing triggers default to a lower priority (-1) than the
                    // others (0). The value is computed once and cached.
                    if (this.Condition == TriggerCondition.ValueIncreasing || this.Condition == TriggerCondition.ValueDecreasing)
                    {
                        this.eventTimePriority = -1;
                    }
                    else
                    {
                        this.eventTimePriority = 0;
                    }
                }

                return this.eventTimePriority.Value;
            }

            set
            {
                this.eventTimePriority = value;
            }
        }

        /// <summary>
        /// Gets or sets the gate width.
        /// </summary>
        /// <value>The gate width.</value>
        public double GateWidthMetres { get; set; }

        /// <summary>
        /// Gets the initial delay condition trigger time.
        /// </summary>
        /// <value>The initial delay condition trigger time.</value>
        public TimeSeconds InitialDelayConditionTriggerTime
        {
            get => initialDelayConditionTriggerTime;
            private set => initialDelayConditionTriggerTime = value;
        }

        public TimeSeconds InitialTrueTime { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is trigger condition uses a condition outside tolerance.
        /// </summary>
        /// <value><c>true</c> If outside tolerance condition; otherwise, <c>false</c>.</value>
        public bool IsOutsideToleranceCondition { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is zero speed condition.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is zero speed condition; otherwise, <c>false</c>.
        /// </value>
        public bool IsZeroSpeedCondition { get; private set; }

        /// <summary>
        /// Gets the end speed provided by the user.
        /// Is the Value if the SetEndSpeedValue() method has been called.
        /// </summary>
        public double EndSpeedRequestedByUser { get; private set; } = 0;

        private bool EndSpeedOverridden { get; set; } = false;

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The source.</value>
        public object Source { get; private set; }

        /// <summary>
        /// Gets the splits.
        /// </summary>
        /// <value>The splits.</value>
        public List<SplitPoint> Splits { get; private set; }

        /// <summary>
        /// Gets the time condition must be true before raising event.
        /// </summary>
        /// <value>The time before true.</value>
        public TimeSeconds TimeBeforeTrue { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value { get; private set; }

        private double DownValue { get; set; }

        private double ActualDownValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Melmevo.TestConditions.TestCondition"/> interpolate values.
        /// </summary>
        /// <value><c>true</c> if interpolate values; otherwise, <c>false</c>.</value>
        public bool InterpolateValues { get; private set; }

        /// <summary>
        /// Gets the lap timing that this <see cref="Melmevo.TestConditions.TestCondition"/>'s split will use
        /// </summary>
        /// <value>The lap timing.</value>
        private LapTiming.LapTiming LapTiming { get; set; }

        /// <summary>
        /// Gets or sets the source description.
        /// </summary>
        /// <value>The source description.</value>
        public string SourceDescription { get; set; }

        /// <summary>
        /// Gets the split description.
        /// </summary>
        /// <value>The split description.</value>
        private string SplitDescription { get; set; }

        /// <summary>
        /// Gets the time that the test was started
        /// </summary>
        private double TestStartTime { get; set; }

        private int TestStartDayCount { get; set; }

        /// <summary>
        /// Gets the time that the delay clock started the count up to the <see cref="DelayBeforeRaisingCondition"/>
        /// </summary>
        private TimeSeconds DelayConditionTriggerTime { get; set; }

        private double UpValue { get; set; }

        private double ActualUpValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether this condition is a one foot roll out condition
        /// </summary>
        internal bool IsOneFootRollOutCondition
        {
            get
            {
                MelmevoChannel rc = this.Source as MelmevoChannel;

                if (rc != null && rc.StandardChannel == VBoxChannel.Distance)
                {
                    // This is an exact floating-point match against one foot expressed in metres.
                    // A value that was rounded or computed differently will not count.
                    if (this.Value == 1 / DistanceConstants.MetresToFeet)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion property

        #region public method

        /// <summary>
        /// Clears the time the event occurred
        /// </summary>
        internal void CleartEventTime()
        {
            this.EventTime = (TimeSeconds)double.NaN;
            this.EventOccurredOnPreviousDay = false;
        }

        public void ClearInitialDelayConditionTriggerTime()
        {
            this.InitialDelayConditionTriggerTime = (TimeSeconds)double.NaN;
        }

        public bool Equals(IEvaluatesToBoolean other)
        {
            // Only another TestCondition can be equal. Sources are compared by kind: a split type,
            // a MelmevoChannel, or a Vbb ChannelDefinition.
            TestCondition otherCondition = other as TestCondition;

            if (otherCondition == null)
            {
                return false;
            }

            // Sources of different kinds, or two sources of any other type, always compare
            // unequal.
            bool sameCondtion = false;

            if (this.Condition == otherCondition.Condition &&
                this.Value == otherCondition.Value &&
                this.TimeBeforeTrue == otherCondition.TimeBeforeTrue)
            {
                if (this.Source is SplitType && otherCondition.Source is SplitType)
                {
                    sameCondtion = (SplitType)this.Source == (SplitType)otherCondition.Source;
                }
                else
                {
                    MelmevoChannel thisSource = this.Source as MelmevoChannel;

                    if (thisSource != null)
                    {
                        MelmevoChannel otherSource = otherCondition.Source as MelmevoChannel;

                        if (otherSource != null)
                        {
                            sameCondtion = thisSource.Equals(otherSource);
                        }
                    }
                    else
                    {
                        MelmevoDataFile.VbbFile.ChannelDefinition thisVbbSource = Source as MelmevoDataFile.VbbFile.ChannelDefinition;
                        if (thisVbbSource != null)
                        {
                            var otherVbbSource = otherCondition.Source as MelmevoDataFile.VbbFile.ChannelDefinition;
                            if (otherVbbSource != null)
                                sameCondtion = thisVbbSource.Equals(otherVbbSource);
                        }
                    }
                }
            }

            return sameCondtion;
        }

        /// <summary>
        /// Evaluates whether the condition is <c>true</c> or <c>false</c> for a <see cref="Melmevo.FileRoutines.Sample"/>.
        /// </summary>
        /// <param name="vboxType">Type of the vbox.</param>
        /// <param name="data">The data to check.</param>
        /// <param name="oldData">Previous data to check.</param>
        /// <param name="utcTime">The time at witch the data was gathered.</param>
        /// <param name="oldUtcTime">The previous time at witch the data was gathered.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The old distance</param>
        /// <param name="sampleRateHz">The sample rate hz.</param>
        /// <param name="dayCount">The day count.</param>
        /// <param name="oldDayCount">The old day count.</param>
        /// <returns><c>true</c> If the is true;<c>false</c> Otherwise</returns>
        public bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, double sampleRateHz, int dayCount = 0, int oldDayCount = 0)
        {
            return this.Evaluate(vboxType, data, oldData, utcTime, oldUtcTime, distance, oldDistance, null, double.NaN, sampleRateHz, dayCount, oldDayCount);
        }

        /// <summary>
        /// Evaluates whether the condition is <c>true</c> or <c>false</c> for a <see cref="Melmevo.FileRoutines.Sample"/>.
        /// </summary>
        /// <param name="vboxType">Type of the vbox.</param>
        /// <param name="data">The data to check.</param>
        /// <param name="oldData">Previous data to check.</param>
        /// <param name="utcTime">The time at witch the data was gathered.</param>
        /// <param name="oldUtcTime">The previous time at witch the data was gathered.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The old distance</param>
        /// <param name="accelerationState">State of the acceleration.</param>
        /// <param name="maximumEventTime">The maximum event time.</param>
        /// <param name="sampleRateHz">The sample rate hz.</param>
        /// <param name="dayCount">The day count.</param>
        /// <param name="oldDayCount">The old day count.</param>
        /// <param name="isFirstPass">As this is the first pass through the file all value should be 0 to ensure no triggers are missed due to stale values</param>
        /// <returns><c>true</c> If the is true;<c>false</c> Otherwise</returns>
        public bool Evaluate(VBoxType vboxType, Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, AccelerationState accelerationState, double maximumEventTime, double sampleRateHz, int dayCount = 0, int oldDayCount = 0, bool isFirstPass = false)
        {
            bool eventTriggered = false;
            this.SplitDescription = string.Empty;
            this.BrakeTriggerEvent = BrakeTriggerEventType.None;

            if (data != null && oldData != null)
            {
                if (!double.IsNaN(maximumEventTime))
                {
                    // maximumEventTime is shifted by whole days so it is on the same scale as
                    // day-counted times.
                    maximumEventTime += dayCount * TestSetup.SecondsInADay;
                }

                if (this.Condition == TriggerCondition.Immediately)
                {
                    if (acceleration == AccelerationType.Any)
                    {
                        eventTriggered = true;
                    }
                    else
                    {
                        // This throws if accelerationState is null and an acceleration type other
                        // than Any is set.
                        eventTriggered = acceleration == accelerationState.AccelerationType;
                    }

                    if (eventTriggered)
                    {
                        this.EventTime = (TimeSeconds)utcTime;
                    }
                }
                else if (this.Source is MelmevoChannel)
                {
                    MelmevoChannel sourceAsChannel = (MelmevoChannel)this.Source;

                    if (sourceAsChannel.StandardChannel is VBoxChannel.CANChannel or VBoxChannel.None)
                    {
                        eventTriggered = this.EvaluateCanData(data, oldData, (MelmevoChannel)this.Source, utcTime, oldUtcTime, maximumEventTime);
                    }
                    else
                    {
                        eventTriggered = this.EvaluateVBoxData(vboxType, data, oldData, (MelmevoChannel)this.Source, utcTime, oldUtcTime, distance, oldDistance, maximumEventTime, sampleRateHz, dayCount, oldDayCount, isFirstPass);
                    }
                }
                else if (this.Source is SplitType)
                {
                    eventTriggered = this.EvaluateSplits(data, oldData, utcTime, oldUtcTime);
                }
                else if (this.Source is ConditionType)
                {
                    eventTriggered = this.EvaluateCondition(utcTime, accelerationState);
                }

                // check time before true before delay.
                // This follows the logic of (100 ms) wait for [x] rpm to go true. This value must remain valid for 100 ms prior to allowing the test to start. If the value goes False at any point in the 100 ms, the 100 ms timer must reinitialise all over again.
                // This may not be the 100% logic intended, but it's the easiest to implement at this time.
                // Further down the track, we may want to bitwise-AND the states together
                // so that all conditions get checked (eg, if an RPM wait and delay wait occur concurrently).
                if (this.TimeBeforeTrue != 0)
                {
                    if (eventTriggered)
                    {
                        // InitialTrueTime != InitialTrueTime is only true for NaN. So the hold
                        // timer starts at the first sample where the condition goes true.
                        if (this.InitialTrueTime != this.InitialTrueTime)
                        {
                            this.InitialTrueTime = this.EventTime;
                        }

                        // The condition must stay true for TimeBeforeTrue before it fires, and any
                        // false sample resets the timer below. For example, true from 5.00 s with
                        // a 0.1 s hold fires at 5.10 s.
                        if (utcTime - this.InitialTrueTime < this.TimeBeforeTrue)
                        {
                            eventTriggered = false;
                        }
                        else
                        {
                            // The reported time is the moment the hold elapsed, not the sample
                            // time. Because EventTime is write-once, this only takes effect if
                            // EventTime is NaN here.
                            this.EventTime = (TimeSeconds)(this.InitialTrueTime + this.TimeBeforeTrue);
                        }
                    }
                    else
                    {
                        this.InitialTrueTime = (TimeSeconds)double.NaN;
                    }
                }

                if (this.DelayBeforeRaisingCondition != 0)
                {
                    // The delay window keeps running once it has started, even if the underlying
                    // condition has since gone false. A DelayConditionTriggerTime that is not NaN
                    // keeps this branch alive on the following samples.
                    if (eventTriggered || this.DelayConditionTriggerTime == this.DelayConditionTriggerTime || this.InitialTrueTime == this.InitialTrueTime)
                    {
                        // The delay clock is anchored to the first triggering EventTime, not the
                        // current sample time. For example, a trigger at 10.02 s with a 2 s delay
                        // raises the event at 12.02 s.
                        if (this.DelayConditionTriggerTime != this.DelayConditionTriggerTime)
                        {
                            // Store the event time from the data before it is modified so we can initialize the t2 split clock to recorded time
                            this.InitialDelayConditionTriggerTime = this.EventTime;

                            this.DelayConditionTriggerTime = this.EventTime;
                        }

                        if (utcTime - this.DelayConditionTriggerTime < this.DelayBeforeRaisingCondition)
                        {
                            eventTriggered = false;
                        }
                        else
                        {
                            // When TimeBeforeTrue is also set, the delay clock is left armed and
                            // the event is not re-stamped. eventTriggered keeps whatever the hold
                            // timer decided.
                            if (this.TimeBeforeTrue != 0)
                            {
                                // InitialTrueCondition is not NaN, don't reset actual rpm time
                            }
                            else
                            {
                                eventTriggered = true;
                                this.EventTime = (TimeSeconds)(this.DelayConditionTriggerTime + this.DelayBeforeRaisingCondition);
                                this.DelayConditionTriggerTime = (TimeSeconds)double.NaN;
                                this.InitialDelayConditionTriggerTime = (TimeSeconds)double.NaN;
                            }
                        }
                    }
                }
            }

            if (eventTriggered)
            {
                // An event time later than the sample time is read as having happened before a day
                // rollover.
                if (this.EventTime > utcTime)
                {
                    this.EventOccurredOnPreviousDay = true;
                }
            }

            this.Description = eventTriggered ? string.Format("{0}{1}", this.SourceDescription, String.IsNullOrEmpty(this.SplitDescription) ? "" : string.Format(" ({0})", this.SplitDescription)) : string.Empty;

            // A false result always leaves EventTime NaN, so stale times never survive into the
            // next sample.
            if (!eventTriggered)
            {
                this.EventTime = (TimeSeconds)double.NaN;
                this.EventOccurredOnPreviousDay = false;
            }

            return eventTriggered;
        }

        /// <summary>
        /// This method is reserved and should not be used.
        /// When implementing the <see cref="T:System.Xml.Serialization.IXmlSerializable"/> interface,
        /// you should return <c>null</c> (Nothing in Visual Basic) from this method,
        /// and instead, if specifying a custom schema is required, use the
        /// <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to
        /// specify the schema.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object
        /// that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/>
        /// method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/>
        /// method.
        ///   </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader"><see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            this.Source = null;

            // An unknown SourceType leaves Source null. Condition, Value and TimeBeforeTrue
            // attributes are still required and throw if they are missing.
            switch (reader.GetAttribute("SourceType"))
            {
                case "Melmevo.DataSource.SplitType":
                    {
                        SplitType sourceValue;
                        // The IsDefined check rejects numeric strings that parse but name no
                        // SplitType member.
                        if (Enum.TryParse(reader.GetAttribute("Source"), out sourceValue) && Enum.IsDefined(typeof(SplitType), sourceValue))
                        {
                            this.Source = sourceValue;
                        }

                        break;
                    }

                case "Melmevo.DataSource.MelmevoChannel":
                    {
                        this.Source = new MelmevoChannel(string.Empty, 0);
                        ((MelmevoChannel)this.Source).ReadXml(reader);

                        break;
                    }
            }

            this.Condition = (TriggerCondition)Enum.Parse(typeof(TriggerCondition), reader.GetAttribute("Condition"));
            this.Value = Double.Parse(reader.GetAttribute("Value"), CultureInfo.InvariantCulture);
            this.TimeBeforeTrue = Double.Parse(reader.GetAttribute("TimeBeforeTrue"), CultureInfo.InvariantCulture);

            // DelayBeforeRaisingCondition is optional, so XML without it still loads and keeps the
            // current delay.
            string delayBeforeRaisingConditionAsString = reader.GetAttribute("DelayBeforeRaisingCondition");

            if (!string.IsNullOrEmpty(delayBeforeRaisingConditionAsString))
            {
                double delayBeforeRaisingCondition;

                if (Double.TryParse(delayBeforeRaisingConditionAsString, NumberStyles.Any, CultureInfo.InvariantCulture, out delayBeforeRaisingCondition))
                {
                    this.DelayBeforeRaisingCondition = delayBeforeRaisingCondition;
                }
            }
        }

        /// <summary>
        /// Sets the end speed value, If this condition is zero speed condition and the value is zero sets the <see cref="TestCondition.Value"/> to <see cref="SpeedConstants.MinimumSpeedKilometresPerHour"/>
        /// </summary>
        public void SetEndSpeedValue()
        {
            // This only applies when Initialize replaced a sub-minimum speed with the minimum GPS
            // speed. The end speed is then raised to the general minimum speed.
            if (this.IsZeroSpeedCondition && Maths.Compare(this.Value, SpeedConstants.MinimumGpsSpeedKilometresPerHour) == ValueIs.Equal)
            {
                this.Value = SpeedConstants.MinimumSpeedKilometresPerHour;
            }
        }

        /// <summary>
        /// Sets the trigger condition to the value the user has assigned to it.
        /// This value <b>will not be revised</b>
        /// </summary>
        /// <param name="value">The end speed value.</param>
        public void OverrideEndSpeedValue(double value)
        {
            this.Value = value;
            EndSpeedOverridden = true;
            // Marking this as a zero-speed condition makes the speed evaluators stamp the event at
            // the crossing sample for the user's value.
            IsZeroSpeedCondition = true;
        }

        /// <summary>
        /// Sets the initial value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="oldData">The old data.</param>
        /// <param name="utcTime">The time.</param>
        /// <param name="oldUtcTime">The old time.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The old distance.</param>
        /// <param name="eventTime">The event time.</param>
        public void SetInitialValue(Sample data, Sample oldData, double utcTime, double oldUtcTime, double distance, double oldDistance, double eventTime)
        {
            // If AutoIncrementValue is check for increments set the initial values.
            if (AutoIncrementValue && this.Value != 0)
            {
                // Rounding to 5 decimal places keeps the later divisor test from failing because
                // of floating-point noise.
                double initialValue = Math.Round(GetExactValue(data, oldData, utcTime, oldUtcTime, distance, oldDistance, eventTime), 5);

                if (initialValue < SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    MelmevoChannel channel = this.Source as MelmevoChannel;

                    if (channel != null)
                    {
                        if (channel.StandardChannel == VBoxChannel.Speed)
                        {
                            initialValue = 0;
                        }
                    }
                }

                // initialValue == initialValue is false only for NaN, so the thresholds stay
                // unchanged when no value could be read.
                if (initialValue == initialValue)
                {
                    if (RoundAutoIncrementValueToNearestDivisor)
                    {
                        // Here the thresholds snap to multiples of Value. For example, with a
                        // start of 47 and a step of 10, the divisor is 4, the band is 40 to 50,
                        // and the up threshold is 50.
                        int divisor = (int)(initialValue / Value);

                        double roundedNumber = divisor * Value;

                        // A start that is already an exact multiple falls through to the symmetric
                        // band below. For example, with a start of 40 and a step of 10, the band
                        // is 30 to 50.
                        if (roundedNumber != initialValue)
                        {
                            this.ActualUpValue = roundedNumber + this.Value;
                            this.ActualDownValue = roundedNumber;

                            this.SetUpDownValues();
                            return;
                        }
                    }

                    // Without rounding, the band is centred on the start value. For example, 47
                    // with a step of 10 gives 37 and 57.
                    this.ActualUpValue = initialValue + this.Value;
                    this.ActualDownValue = initialValue - this.Value;

                    this.SetUpDownValues();
                }
            }
            else
            {
                if (this.Condition == TriggerCondition.OutsideTolerance)
                {
                    double initialValue = GetExactValue(data, oldData, utcTime, oldUtcTime, distance, oldDistance, eventTime);

                    if (initialValue == initialValue)
                    {
                        this.ActualUpValue = initialValue + this.Value;
                        this.ActualDownValue = initialValue - this.Value;
                        this.SetUpDownValues();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the start time of the test
        /// </summary>
        public void SetTestStartTime(double testStartTime, int dayCount)
        {
            this.TestStartTime = testStartTime;
            this.TestStartDayCount = dayCount;
            this.EventTime = (TimeSeconds)double.NaN;
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // This throws if Source is null, for example after ReadXml met an unknown SourceType.
            writer.WriteAttributeString("SourceType", this.Source.GetType().ToString());

            if (this.Source is MelmevoChannel)
            {
                ((MelmevoChannel)this.Source).WriteXml(writer);
            }
            else
            {
                // This writes an enum or other source by name, matching the Enum.TryParse in
                // ReadXml. A ConditionType written here is not restored by ReadXml.
                writer.WriteAttributeString("Source", this.Source.ToString());
            }

            writer.WriteAttributeString("Condition", this.Condition.ToString());
            // The invariant culture keeps numbers round-tripping with ReadXml whatever the machine
            // locale.
            writer.WriteAttributeString("Value", this.Value.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("TimeBeforeTrue", this.TimeBeforeTrue.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DelayBeforeRaisingCondition", this.DelayBeforeRaisingCondition.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Checks if the channel provided is one we can calculate from the raw channel data.
        /// If it is not and we can calculate it we find the calculated channel
        /// </summary>
        /// <param name="channel">Channel to check</param>
        /// <returns>If we can calculated it the calculated channel, else it we are given it reruns it back</returns>
        internal static MelmevoChannel CheckForCalculatedChannel(MelmevoChannel channel)
        {
            MelmevoChannelResult rcr = channel as MelmevoChannelResult;

            // A result channel already backed by a Vbb channel is returned unchanged.
            if (rcr != null && rcr.VbbChannel != null)
            {
                return channel;
            }
            // Check if it's a channel that's already populated. If it's not we may want to calculate it from the raw data
            else if (channel.StandardChannel != VBoxChannel.None && channel.StandardChannel2 == VBoxChannel2.None)
            {
                switch (channel.StandardChannel)
                {
                    case VBoxChannel.LatAccelerationG:
                        return new MelmevoChannel(Resources.LateralAcceleration, 0, VBoxChannel.CANChannel, Resources.AccelerationUnit_G);
                    case VBoxChannel.LongAccelerationG:
                        return new MelmevoChannel(Resources.LongitudinalAcceleration, 0, VBoxChannel.CANChannel, Resources.AccelerationUnit_G);
                    default:
                        return channel;
                }
            }

            // If we can't calculate a channel return the channel provided
            return channel;
        }

        /// <summary>
        /// Checks if the current speed and the previous speed means the run has ended.
        /// </summary>
        /// <param name="utcTime">The current time.</param>
        /// <param name="oldUtcTime">The previous time.</param>
        /// <param name="speedKmh">The current speed.</param>
        /// <param name="oldSpeedKmh">The previous speed.</param>
        /// <param name="sampleRateHz">The sample rate hz.</param>
        /// <returns><c>true</c> If a new run occurred; otherwise, <c>false</c></returns>
        internal static bool IsNewRun(double utcTime, double oldUtcTime, double speedKmh, double oldSpeedKmh, double sampleRateHz)
        {
            bool isNewRun = false;

            if (!double.IsNaN(speedKmh) && !double.IsNaN(oldSpeedKmh))
            {
                // A gap that does not match one sample period, to 2 decimal places, counts as a
                // break. After such a break, starting from near standstill at 10 or below marks a
                // new run.
                if (!double.IsNaN(oldUtcTime) && !RoundEquals(utcTime - oldUtcTime, 1 / sampleRateHz))
                {
                    if (oldSpeedKmh < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                    {
                        if (speedKmh <= 10)
                        {
                            isNewRun = true;
                        }
                    }
                }
            }

            return isNewRun;
        }

        #endregion public method

        #region private method

        /// <summary>
        /// Checks if the auto increment values are correct and the trigger condition has been met.
        /// </summary>
        /// <param name="dataNow">The current data value.</param>
        /// <param name="oldData">The old data value.</param>
        /// <param name="time">The current time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns><c>true</c> if the correct values are present and the condition is met; otherwise, <c>false</c></returns>
        private bool CheckAutoIncrementValues(double dataNow, double oldData, double time, double oldTime)
        {
            bool eventTrigged = false;

            // If AutoIncrementValue is check for increments check them.
            if (this.AutoIncrementValue && this.Value != 0)
            {
                // Crossing the up threshold moves the band up one step. The down threshold becomes
                // two steps below the new up threshold. For example, with a band of 40 to 50 and a
                // step of 10, the band becomes 50 to 60.
                if (Maths.Compare(dataNow, this.UpValue) == ValueIs.Greater)
                {
                    eventTrigged = true;

                    // EventTime is cleared first because its setter will not overwrite a time that
                    // is already set.
                    this.EventTime = (TimeSeconds)double.NaN;
                    this.EventTime = this.GetExactTime(dataNow, oldData, this.UpValue, time, oldTime);

                    this.ActualUpValue += this.Value;
                    this.ActualDownValue = this.ActualUpValue - (2 * this.Value);
                }
                else if (Maths.Compare(dataNow, this.DownValue) == ValueIs.Less)
                {
                    eventTrigged = true;

                    this.EventTime = (TimeSeconds)double.NaN;
                    this.EventTime = this.GetExactTime(dataNow, oldData, this.DownValue, time, oldTime);

                    // Falling below the down threshold moves the band down one step, keeping its
                    // width at twice the step.
                    this.ActualDownValue -= this.Value;
                    this.ActualUpValue = this.ActualDownValue + (2 * this.Value);
                }

                if (eventTrigged)
                {
                    this.SetUpDownValues();
                }
            }

            return eventTrigged;
        }

        /// <summary>
        /// Evaluates a value against the trigger condition.
        /// </summary>
        /// <param name="dataNow">The current data value.</param>
        /// <param name="oldData">The old data value.</param>
        /// <param name="time">The current time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <param name="maximumEventTime">Maximum time of the event.</param>
        /// <returns><c>true</c> if the condition is met; otherwise, <c>false</c></returns>
        private bool Evaluate(double dataNow, double oldData, double time, double oldTime, double maximumEventTime)
        {
            bool eventTriggered = false;
            // Interpolated values are rounded to 9 decimal places so that tiny interpolation
            // errors don't flip the comparison.
            const int NumberOfDecimalPlaces = 9;

            switch (this.Condition)
            {
                case TriggerCondition.Equal:
                    if (!AutoIncrementValue)
                    {
                        eventTriggered = EvaluateEqualCondition(dataNow, oldData, Value, time, oldTime);
                    }
                    else
                    {
                        eventTriggered = this.CheckAutoIncrementValues(dataNow, oldData, time, oldTime);
                    }

                    break;

                case TriggerCondition.NotEqual:
                    if (!double.IsNaN(maximumEventTime))
                    {
                        // As in the branches below, this interpolates to maximumEventTime.
                        dataNow = this.InterpolateValues ? Maths.FindExactValue(time, oldTime, maximumEventTime, dataNow, oldData) : dataNow;

                        dataNow = Math.Round(dataNow, NumberOfDecimalPlaces);
                    }

                    if (Maths.Compare(dataNow, this.Value) != ValueIs.Equal)
                    {
                        eventTriggered = true;

                        // With a maximum event time set, the event is stamped at that time rather
                        // than at the sample time.
                        if (!double.IsNaN(maximumEventTime))
                        {
                            this.EventTime = (TimeSeconds)maximumEventTime;
                        }
                        else
                        {
                            this.EventTime = (TimeSeconds)time;
                        }
                    }

                    break;

                case TriggerCondition.GreaterThan:
                    if (!double.IsNaN(maximumEventTime))
                    {
                        dataNow = this.InterpolateValues ? Maths.FindExactValue(time, oldTime, maximumEventTime, dataNow, oldData) : dataNow;

                        dataNow = Math.Round(dataNow, NumberOfDecimalPlaces);
                    }

                    if (Maths.Compare(dataNow, this.Value) == ValueIs.Greater)
                    {
                        eventTriggered = true;

                        if (!double.IsNaN(maximumEventTime))
                        {
                            this.EventTime = (TimeSeconds)maximumEventTime;
                        }
                        else
                        {
                            this.EventTime = (TimeSeconds)time;
                        }
                    }

                    break;

                // This stamps the interpolated crossing time, which may fall between the two
                // samples.
                case TriggerCondition.GreaterThanOrEqual:
                    if (Maths.Compare(dataNow, this.Value) != ValueIs.Less)
                    {
                        eventTriggered = true;
                        this.EventTime = this.GetExactTime(dataNow, oldData, this.Value, time, oldTime);
                    }

                    break;

                case TriggerCondition.LessThan:
                    if (!double.IsNaN(maximumEventTime))
                    {
                        dataNow = this.InterpolateValues ? Maths.FindExactValue(time, oldTime, maximumEventTime, dataNow, oldData) : dataNow;

                        dataNow = Math.Round(dataNow, NumberOfDecimalPlaces);
                    }

                    if (Maths.Compare(dataNow, this.Value) == ValueIs.Less)
                    {
                        eventTriggered = true;

                        if (!double.IsNaN(maximumEventTime))
                        {
                            this.EventTime = (TimeSeconds)maximumEventTime;
                        }
                        else
                        {
                            this.EventTime = (TimeSeconds)time;
                        }
                    }

                    break;

                case TriggerCondition.LessThanOrEqual:
                    if (Maths.Compare(dataNow, this.Value) != ValueIs.Greater)
                    {
                        eventTriggered = true;
                        this.EventTime = this.GetExactTime(dataNow, oldData, this.Value, time, oldTime);
                    }

                    break;

                case TriggerCondition.True:
                    // Any non-zero reading counts as true.
                    if (Maths.Compare(dataNow, 0) != ValueIs.Equal)
                    {
                        eventTriggered = true;
                        this.EventTime = (TimeSeconds)time;
                    }

                    break;

                case TriggerCondition.False:
                    if (Maths.Compare(dataNow, 0) == ValueIs.Equal)
                    {
                        eventTriggered = true;
                        this.EventTime = (TimeSeconds)time;
                    }

                    break;

                case TriggerCondition.OutsideTolerance:
                    if (Maths.Compare(dataNow, this.UpValue) == ValueIs.Greater)
                    {
                        this.EventTime = this.GetExactTime(dataNow, oldData, this.UpValue, time, oldTime);
                        eventTriggered = true;
                    }
                    else if (Maths.Compare(dataNow, this.DownValue) == ValueIs.Less)
                    {
                        this.EventTime = this.GetExactTime(dataNow, oldData, this.DownValue, time, oldTime);
                        eventTriggered = true;
                    }

                    break;

                case TriggerCondition.ValueCrossed:
                    // This fires on a crossing in either direction. Sitting exactly on the value,
                    // then moving off it, also counts.
                    if ((oldData >= Value && dataNow < Value) || (oldData <= Value && dataNow > Value))
                    {
                        EventTime = GetExactTime(dataNow, oldData, Value, time, oldTime);
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueGreaterThanAndIncreasing:
                    if (oldData <= Value && dataNow > Value)
                    {
                        EventTime = GetExactTime(dataNow, oldData, Value, time, oldTime);
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueGreaterThanOrEqualAndIncreasing:
                    if (oldData < Value && dataNow >= Value)
                    {
                        EventTime = GetExactTime(dataNow, oldData, Value, time, oldTime);
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueLessThanAndDecreasing:
                    if (oldData >= Value && dataNow < Value)
                    {
                        EventTime = GetExactTime(dataNow, oldData, Value, time, oldTime);
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueLessThanOrEqualAndDecreasing:
                    if (oldData > Value && dataNow <= Value)
                    {
                        EventTime = GetExactTime(dataNow, oldData, Value, time, oldTime);
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueDecreasing:
                    // This fires on any sample-to-sample change with no threshold. It is stamped
                    // at the sample time.
                    if (oldData > dataNow)
                    {
                        EventTime = (TimeSeconds)time;
                        eventTriggered = true;
                    }

                    break;
                case TriggerCondition.ValueIncreasing:
                    if (oldData < dataNow)
                    {
                        EventTime = (TimeSeconds)time;
                        eventTriggered = true;
                    }

                    break;
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates the CAN data and checks if the trigger condition has been met.
        /// </summary>
        /// <param name="data">The data to evaluate.</param>
        /// <param name="oldData">The previous data.</param>
        /// <param name="source">The source channel.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <param name="maximumEventTime">The maximum event time.</param>
        /// <returns><c>true</c> if the condition is met; otherwise, <c>false</c></returns>
        private bool EvaluateCanData(Sample data, Sample oldData, MelmevoChannel source, double time, double oldTime, double maximumEventTime)
        {
            bool eventTriggered = false;
            bool searchCalculatedChannel = false;
            double value = 0;

            //Select from active channels
            if (data.CanChannels != null)
            {
                // The previous value is taken from the old sample's matching channel. If the old
                // sample lacks the channel, the current value is used, so no change is seen.
                foreach (MelmevoChannel newChannel in data.CanChannels.Channels.Where(c => c.Equals(source)))
                {
                    value = newChannel.Value;

                    if (oldData != null && oldData.CanChannels != null)
                    {
                        foreach (MelmevoChannel oldChannel in oldData.CanChannels.Channels.Where(c => c.Equals(source)))
                        {
                            value = oldChannel.Value;
                            // Finding the channel in the previous sample's CAN set skips the
                            // calculated-channel search below.
                            searchCalculatedChannel = true;
                            break; /* channel is found */
                        }
                    }

                    if (!String.IsNullOrEmpty(newChannel.Name))
                    {
                        // A NaN previous value is replaced by the last non-NaN previous value and
                        // its time, so gaps in slow CAN data still interpolate across.
                        if (double.IsNaN(value))
                        {
                            if (this.lastNonNaNOldValueOfcanChannel.ContainsKey(newChannel.Name))
                            {
                                var data1 = this.lastNonNaNOldValueOfcanChannel[newChannel.Name];
                                oldTime = data1.Item1;
                                value = data1.Item2;
                            }
                        }
                        else
                        {
                            this.lastNonNaNOldValueOfcanChannel[newChannel.Name] = (oldTime, value);
                        }
                    }

                    // A NaN current value never triggers.
                    eventTriggered = !double.IsNaN(newChannel.Value) && this.Evaluate(newChannel.Value, value, time, oldTime, maximumEventTime);
                }
            }

            /* if not found in active channels, search in calculated channels */
            if (!searchCalculatedChannel && data.CalculatedChannels != null)
            {
                foreach (MelmevoChannel channel in data.CalculatedChannels.Channels.Where(c => c.Equals(source)))
                {
                    value = channel.Value;

                    if (oldData != null && oldData.CalculatedChannels != null)
                    {
                        foreach (MelmevoChannel oldChannel in oldData.CalculatedChannels.Channels.Where(c => c.Equals(source)))
                        {
                            value = oldChannel.Value;
                            break;  /* channel is found */
                        }
                    }

                    eventTriggered = this.Evaluate(channel.Value, value, time, oldTime, maximumEventTime);
                }
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates a condition. eg. End of Acceleration
        /// </summary>
        /// <param name="time">The current time.</param>
        /// <param name="accelerationState">State of the acceleration.</param>
        /// <returns><c>true</c> if the condition is met; otherwise, <c>false</c></returns>
        /// <exception cref="System.ArgumentException">Thrown when condition is not set to EndOfAcceleration</exception>
        private bool EvaluateCondition(double time, AccelerationState accelerationState)
        {
            bool eventTriggered = false;

            // Source must be a ConditionType here. Anything other than EndOfAcceleration throws.
            switch ((ConditionType)this.Source)
            {
                case ConditionType.EndOfAcceleration:
                    {
                        // A null acceleration state never triggers.
                        eventTriggered = accelerationState != null && accelerationState.EndOfAccelerationReached;

                        if (eventTriggered)
                        {
                            this.EventTime = (TimeSeconds)time;
                        }

                        break;
                    }

                default:
                    throw new ArgumentException("EvaluateCondition - unhandled ConditionType expecting EndOfAcceleration");
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates the equal condition and checks if the trigger condition has been met.
        /// </summary>
        /// <param name="dataNow">The current data value.</param>
        /// <param name="oldData">The previous data value.</param>
        /// <param name="value">The value.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns><c>true</c> if the condition is met; otherwise, <c>false</c></returns>
        private bool EvaluateEqualCondition(double dataNow, double oldData, double value, double time, double oldTime)
        {
            bool eventTriggered = false;

            // An exact match is stamped at the sample time. A strict crossing between samples is
            // interpolated instead.
            if (Maths.Compare(dataNow, value) == ValueIs.Equal)
            {
                eventTriggered = true;
                this.EventTime = (TimeSeconds)time;
            }
            else if ((Maths.Compare(dataNow, value) == ValueIs.Greater && Maths.Compare(oldData, value) == ValueIs.Less) ||
                     (Maths.Compare(dataNow, value) == ValueIs.Less && Maths.Compare(oldData, value) == ValueIs.Greater))
            {
                this.EventTime = this.GetExactTime(dataNow, oldData, value, time, oldTime);
                eventTriggered = true;
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates the splits.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="oldData">The old data.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns><c>true</c> if a split was generated; otherwise, <c>false</c></returns>
        private bool EvaluateSplits(Sample data, Sample oldData, double time, double oldTime)
        {
            bool eventTriggered = false;

            if (data.StandardChannels != null)
            {
                MelmevoChannel latitude = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude);
                MelmevoChannel longitude = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude);
                MelmevoChannel altitude = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Height);

                // time == time rejects a NaN time.
                if (latitude != null && longitude != null && time == time)
                {
                    if (oldData != null && oldData.StandardChannels != null)
                    {
                        MelmevoChannel oldLatitude = oldData.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude);
                        MelmevoChannel oldLongitude = oldData.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude);
                        MelmevoChannel oldAltitude = oldData.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Height);

                        if (oldLatitude != null && oldLongitude != null)
                        {
                            // Missing altitude is treated as 0.
                            eventTriggered = this.EvaluateSplits(latitude.Value, longitude.Value, altitude?.Value ?? 0, oldLatitude.Value, oldLongitude.Value, oldAltitude?.Value ?? 0, time, oldTime);
                        }
                    }
                }
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates the splits.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="oldLatitude">The old latitude.</param>
        /// <param name="oldLongitude">The old longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns><c>true</c> if a split was generated; otherwise, <c>false</c></returns>
        private bool EvaluateSplits(double latitude, double longitude, double oldLatitude, double oldLongitude, double time, double oldTime)
        {
            return this.EvaluateSplits(latitude, longitude, 0, oldLatitude, oldLongitude, 0, time, oldTime);
        }

        /// <summary>
        /// Evaluates the splits.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="altitude">The altitude</param>
        /// <param name="oldLatitude">The old latitude.</param>
        /// <param name="oldLongitude">The old longitude.</param>
        /// <param name="oldAltitude">The old altitude</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns><c>true</c> if a split was generated; otherwise, <c>false</c></returns>
        private bool EvaluateSplits(double latitude, double longitude, double altitude, double oldLatitude, double oldLongitude, double oldAltitude, double time, double oldTime)
        {
            bool eventTriggered = false;

            // Calculate the base point if it has not already been calculated
            if (!BasePoint.Calculated)
            {
                // The base point is only fixed from a non-zero position, so an empty 0,0 fix is
                // not used as the origin.
                if (latitude != 0 && longitude != 0)
                {
                    BasePoint.Calculate(latitude, longitude);
                }
            }

            DataNowAndThen[] interpolationTimesAtStartAndEndOfGate;

            // If this is the first loop then the old data values is the same as the current values so no 
            // interpolation will be done, Use data now and then to start with
            if (oldTime == oldTime)
            {
                interpolationTimesAtStartAndEndOfGate = new DataNowAndThen[1] { new DataNowAndThen(time, oldTime) };
            }
            else
            {
                interpolationTimesAtStartAndEndOfGate = new DataNowAndThen[1] { new DataNowAndThen(time, time) };
            }

            if (this.LapTiming == null)
            {
                // No custom splits are used using the default ones so lets loop through the results and see if the type contains a the split type required
                foreach (SplitResult splitResult in Melmevo.LapTiming.LapTiming.VirtualGate((TimeSeconds)time, new DataNowAndThen(latitude, oldLatitude), new DataNowAndThen(longitude, oldLongitude), new DataNowAndThen(altitude, oldAltitude), interpolationTimesAtStartAndEndOfGate))
                {
                    if (splitResult.Split.Type == (SplitType)this.Source)
                    {
                        // We found the right split no, need to check for any more
                        eventTriggered = true;
                        this.EventTime = (TimeSeconds)splitResult.InterpolatedValues[0];
                        this.SplitDescription = splitResult.Split.Name;
                        break;
                    }
                }
            }
            else
            {
                // Custom splits are being used using so lets loop through the results and see if the type contains a the split type required
                foreach (SplitResult splitResult in this.LapTiming.VirtualGate((TimeSeconds)time, new DataNowAndThen(latitude, oldLatitude), new DataNowAndThen(longitude, oldLongitude), new DataNowAndThen(altitude, oldAltitude), this.Splits, this.GateWidthMetres, interpolationTimesAtStartAndEndOfGate))
                {
                    if (splitResult.Split.Type == (SplitType)this.Source)
                    {
                        // We found the right split no, need to check for any more
                        eventTriggered = true;
                        this.EventTime = (TimeSeconds)splitResult.InterpolatedValues[0];
                        this.SplitDescription = splitResult.Split.Name;
                        break;
                    }
                }
            }

            return eventTriggered;
        }

        /// <summary>
        /// Evaluates a VBox channel data. This checks that it is the correct VBox channel.
        /// </summary>
        /// <param name="vboxType">VBox type.</param>
        /// <param name="data">The data.</param>
        /// <param name="oldData">The old data.</param>
        /// <param name="source">The source.</param>
        /// <param name="time">The current time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <param name="distance">The current distance.</param>
        /// <param name="oldDistance">The old distance.</param>
        /// <param name="maximumEventTime">The maximum event time.</param>
        /// <param name="sampleRateHz">The GPS sample rate.</param>
        /// <param name="dayCount">Number of days</param>
        /// <param name="oldDayCount">Number of days for the previous sample</param>
        /// <param name="isFirstPass">As this is the first pass through the file all value should be 0 to ensure no triggers are missed due to stale values</param>
        /// <returns><c>true</c> if the condition was met; otherwise, <c>false</c></returns>
        private bool EvaluateVBoxData(VBoxType vboxType, Sample data, Sample oldData, MelmevoChannel source, double time, double oldTime, double distance,
                                      double oldDistance, double maximumEventTime, double sampleRateHz, int dayCount, int oldDayCount, bool isFirstPass = false)
        {
            bool eventTriggered = false;

            if (data.StandardChannels != null)
            {
                MelmevoChannel channel = null;

                bool useDistance = false;

                switch (source.StandardChannel)
                {
                    case VBoxChannel.Satellites:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Satellites);
                            break;
                        }

                    case VBoxChannel.Time:
                    case VBoxChannel.TimeSinceMidnight:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
                            break;
                        }

                    case VBoxChannel.Latitude:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude);
                            break;
                        }

                    case VBoxChannel.Longitude:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude);
                            break;
                        }

                    case VBoxChannel.Speed:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);

                            // This check is because we need to handle the case whereby the vehicle is far away and the channel calculates 0 for the speed
                            // incorrectly then when it starts moving the move move is identified wrong and will not trigger. 
                            if (Value == SpeedConstants.MinimumGpsSpeedKilometresPerHour && !double.IsNaN(oldTime) && sampleRateHz != 0)
                            {
                                // Need to limit the timespan which we get this to prevent it triggering for odd samples
                                if (Maths.Compare(time - oldTime, 1 / sampleRateHz) != ValueIs.Equal)
                                {
                                    oldTime = time;
                                }
                            }

                            break;
                        }

                    case VBoxChannel.Heading:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading);
                            break;
                        }

                    case VBoxChannel.Height:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Height);
                            break;
                        }

                    case VBoxChannel.VerticalVelocity:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.VerticalVelocity);
                            break;
                        }

                    case VBoxChannel.LongAccelerationG:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.LongAccelerationG);
                            break;
                        }

                    case VBoxChannel.LatAccelerationG:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.LatAccelerationG);
                            break;
                        }

                    case VBoxChannel.Distance:
                        {
                            useDistance = true;
                            break;
                        }

                    case VBoxChannel.RTKHeading:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.RTKHeading);
                            break;
                        }

                    case VBoxChannel.ADCTrigger:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.ADCTrigger);
                            break;
                        }

                    case VBoxChannel.TriggerTimeSec:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.TriggerTimeSec);
                            break;
                        }

                    case VBoxChannel.ADCTriggerFlag:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.ADCTriggerFlag);
                            break;
                        }

                    case VBoxChannel.BrakeTrigger:
                        {
                            if (vboxType == VBoxType.VBoxSto)
                            {
                                channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.TriggerTimeSec);
                            }
                            else
                            {
                                channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.BrakeTrigger);
                            }

                            break;
                        }

                    case VBoxChannel.ExternalSignal:
                        {
                            channel = data.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.ExternalSignal);
                            break;
                        }

                    default:
                        break;
                }

                if (channel != null)
                {
                    double valueInput = channel.Value;
                    // If the previous sample lacks the channel, the old value defaults to the
                    // current one.
                    double oldValueInput = valueInput;

                    if (oldData != null && oldData.StandardChannels != null)
                    {
                        // Find the old channel and use it's value 
                        MelmevoChannel oldChannel = oldData.StandardChannels.Channels.Find(c => c.StandardChannel == channel.StandardChannel);

                        if (oldChannel != null)
                        {
                            oldValueInput = oldChannel.Value;
                        }
                    }

                    valueInput = channel.Value;

                    // This is the first pass through the file so everything is 0 to ensure no triggers are missed due to stale values
                    if (isFirstPass && channel.StandardChannel == VBoxChannel.Speed)
                    {
                        valueInput = 0;
                        oldValueInput = 0;
                    }

                    // Test start time has been set so change the value so elapsed time seconds is as we want it.
                    if (source.StandardChannel == VBoxChannel.TimeSinceMidnight)
                    {
                        oldValueInput = oldTime - (TestStartTime + TestStartDayCount * TestSetup.SecondsInADay);
                        valueInput = time - (TestStartTime + TestStartDayCount * TestSetup.SecondsInADay);
                    }

                    eventTriggered = this.Evaluate(valueInput, oldValueInput, time, oldTime, maximumEventTime);

                    // If the trigger elapsedtime condition and the trigger result condition have been met and
                    // the test condition is a speed condition and the new value is 0 then use the current gpstimeseconds as the trigger event time
                    if (eventTriggered)
                    {
                        if (channel.StandardChannel == VBoxChannel.Speed)
                        {
                            // A minimum-speed trigger is stamped at the sample time, not
                            // interpolated.
                            if (this.Value == SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                            {
                                this.EventTime = (TimeSeconds)time;
                            }

                            // If we are overriding the initial value track the time it first occurs so that we get the trigger value.
                            if (this.EndSpeedOverridden)
                                this.eventTime = (TimeSeconds) (valueInput < this.Value ? oldTime : time);
                        }
                        else if (channel.StandardChannel == VBoxChannel.TriggerTimeSec)
                        {
                            this.BrakeTriggerEvent = BrakeTriggerEventType.TriggerEventTime;
                        }
                        else if (channel.StandardChannel == VBoxChannel.BrakeTrigger)
                        {
                            this.BrakeTriggerEvent = BrakeTriggerEventType.BrakeTriggerFlag;
                        }
                    }
                }
                else
                {
                    // Just so we don't break the meathod hide the fact we want to use the distance
                    if (useDistance)
                    {
                        // Distance has no channel in the sample, so it is fed from the distance
                        // arguments instead.
                        eventTriggered = this.Evaluate(distance, oldDistance, time, oldTime, maximumEventTime);
                    }
                }
            }

            return eventTriggered;
        }

        /// <summary>
        /// Gets the VBox channel value.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="data">The data.</param>
        /// <returns>Channel value</returns>
        private double GetChannelValue(MelmevoChannel source, Sample data)
        {
            double dataReading = double.NaN;

            if (source.StandardChannel is VBoxChannel.CANChannel or VBoxChannel.None)
            {
                //Select from active channels
                if (data.CanChannels != null)
                {
                    foreach (MelmevoChannel channel in data.CanChannels.Channels.Where(c => c.Equals(source)))
                    {
                        dataReading = channel.Value;
                        break;  /* channel is found */
                    }

                    //Search in Calculated Channels, if not found
                    if ((dataReading != dataReading) && (data.CalculatedChannels != null))
                    {
                        foreach (MelmevoChannel channel in data.CalculatedChannels.Channels.Where(c => c.Equals(source)))
                        {
                            dataReading = channel.Value;
                            break;  /* channel is found */
                        }
                    }
                }
            }
            else
            {
                if (data.StandardChannels != null)
                {
                    if (source.StandardChannel == VBoxChannel.TimeSinceMidnight)
                    {
                        foreach (MelmevoChannel channel in
                            data.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time))
                        {
                            // Unlike EvaluateVBoxData, this elapsed time leaves out the day count.
                            dataReading = channel.Value - this.TestStartTime;
                            break;
                        }
                    }
                    else
                    {
                        foreach (MelmevoChannel channel in data.StandardChannels.Channels.Where(c => c.StandardChannel == source.StandardChannel))
                        {
                            dataReading = channel.Value;
                            break;
                        }
                    }
                }
            }

            return dataReading;
        }

        /// <summary>
        /// Gets the time the value was triggered.
        /// </summary>
        /// <param name="dataNow">The data now.</param>
        /// <param name="oldData">The old data.</param>
        /// <param name="valueRequired">The value that was required.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <returns>The time that the value triggered</returns>
        private TimeSeconds GetExactTime(double dataNow, double oldData, double valueRequired, double time, double oldTime)
        {
            // A NaN sample time gives 0, not NaN.
            TimeSeconds exactTime = 0;

            if (time == time)
            {
                if (oldTime == oldTime)
                {
                    // If the interpolated time lands after the current sample, it is clamped.
                    // Greater-than conditions take the old time, the others take the current time.
                    exactTime = (TimeSeconds)(this.InterpolateValues ? Maths.FindExactValue(dataNow, oldData, valueRequired, time, oldTime) : time);

                    if (exactTime > time)
                    {
                        if (this.Condition == TriggerCondition.GreaterThan || this.Condition == TriggerCondition.GreaterThanOrEqual)
                        {
                            exactTime = (TimeSeconds)oldTime;
                        }
                        else
                        {
                            exactTime = (TimeSeconds)time;
                        }
                    }
                }
                else
                {
                    exactTime = (TimeSeconds)time;
                }
            }

            return exactTime;
        }

        /// <summary>
        /// Gets the exact value that caused the trigger.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="oldData">The old data.</param>
        /// <param name="time">The time.</param>
        /// <param name="oldTime">The old time.</param>
        /// <param name="distance">The distance.</param>
        /// <param name="oldDistance">The old distance.</param>
        /// <param name="eventTime">The event time.</param>
        /// <returns>The exact value that caused the trigger</returns>
        private double GetExactValue(Sample data, Sample oldData, double time, double oldTime, double distance, double oldDistance, double eventTime)
        {
            double exactValue = double.NaN;
            double valueNow = double.NaN;
            double oldValue = double.NaN;

            if (this.Source is MelmevoChannel)
            {
                MelmevoChannel source = (MelmevoChannel)this.Source;

                if (source.StandardChannel == VBoxChannel.Distance)
                {
                    valueNow = distance;
                    oldValue = oldDistance;
                }
                else
                {
                    valueNow = GetChannelValue(source, data);
                    oldValue = GetChannelValue(source, oldData);
                }

                if (valueNow == valueNow)
                {
                    exactValue = valueNow;

                    if (oldValue == oldValue)
                    {
                        exactValue = this.InterpolateValues ? Maths.FindExactValue(time, oldTime, eventTime, valueNow, oldValue) : valueNow;

                        // Interpolated speed below the GPS minimum is reported as 0, and negative
                        // distance is reported as 0.
                        if (source.StandardChannel == VBoxChannel.Speed && exactValue < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                        {
                            exactValue = 0;
                        }
                        else if (source.StandardChannel == VBoxChannel.Distance && exactValue < 0)
                        {
                            exactValue = 0;
                        }
                    }
                }
            }

            return exactValue;
        }

        /// <summary>
        /// Initializes the Melmevo.TestConditions.TestCondition.
        /// </summary>
        /// <param name="source">The source to check for.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="value">The value.</param>
        /// <param name="timeBeforeTrue">The time before true.</param>
        /// <param name="autoIncrementValue">If set to <c>true</c> auto increment value.</param>
        /// <param name="interpolateValues">Interpolate values or just use them.</param>
        private void Initialize(object source, TriggerCondition condition, double value, double timeBeforeTrue, bool autoIncrementValue, bool interpolateValues)
        {
            this.InterpolateValues = interpolateValues;
            this.Source = source;
            this.Condition = condition;
            this.Value = value;
            this.TimeBeforeTrue = timeBeforeTrue;
            this.AutoIncrementValue = autoIncrementValue;
            this.IsZeroSpeedCondition = false;
            this.InitialTrueTime = (TimeSeconds)double.NaN;
            this.DelayConditionTriggerTime = (TimeSeconds)double.NaN;
            this.initialDelayConditionTriggerTime = (TimeSeconds)double.NaN;
            this.IsOutsideToleranceCondition = condition == TriggerCondition.OutsideTolerance;

            if (source is ConditionType)
            {
                this.SourceDescription = ((ConditionType)source).LocalisedString();
            }
            else if (source is SplitType)
            {
                this.SourceDescription = ((SplitType)source).LocalisedString();
            }
            else
            {
                // A non-channel source passes null here and gets no description.
                MelmevoChannel channel = CheckForCalculatedChannel(source as MelmevoChannel);

                if (channel != null)
                {
                    if (channel.StandardChannel is VBoxChannel.CANChannel or VBoxChannel.None)
                    {
                        this.SourceDescription = channel.Name;
                    }
                    else
                    {
                        this.SourceDescription = channel.StandardChannel.LocalisedString();
                    }

                    if (!autoIncrementValue)
                    {
                        if (channel.StandardChannel == VBoxChannel.Speed)
                        {
                            // A speed target below the GPS minimum is raised to that minimum and
                            // flagged as a zero-speed condition. The requested value is kept in
                            // EndSpeedRequestedByUser. Increasing and decreasing conditions are
                            // left alone.
                            if (value < SpeedConstants.MinimumGpsSpeedKilometresPerHour && condition != TriggerCondition.ValueIncreasing && condition != TriggerCondition.ValueDecreasing)
                            {
                                EndSpeedRequestedByUser = value;
                                this.Value = SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                                this.IsZeroSpeedCondition = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the up down values.
        /// Checks if the current value of the speed condition is less than the minimum speed and if so sets them to the minimum speed.
        /// </summary>
        private void SetUpDownValues()
        {
            this.UpValue = this.ActualUpValue;
            this.DownValue = this.ActualDownValue;

            if (SourceIsSpeedChannel())
            {
                // For speed, non-negative thresholds are clamped up to the minimum speed. Negative
                // thresholds are kept as they are.
                if (ActualUpValue >= 0)
                {
                    this.UpValue = Math.Max(ActualUpValue, SpeedConstants.MinimumSpeedKilometresPerHour);
                }

                if (ActualDownValue >= 0)
                {
                    this.DownValue = Math.Max(ActualDownValue, SpeedConstants.MinimumSpeedKilometresPerHour);
                }
            }
        }

        /// <summary>
        /// Check if the source channel is a speed channel
        /// </summary>
        /// <returns><c>true</c> if the source channel is a speed channel, otherwise <c>false</c></returns>
        private bool SourceIsSpeedChannel() => SourceIsVboSpeedChannel || SourceIsVbbSpeedChannel;
        private bool SourceIsVboSpeedChannel => Source is MelmevoChannel sourceAsMelmevoChannel && sourceAsMelmevoChannel.StandardChannel == VBoxChannel.Speed;
        private bool SourceIsVbbSpeedChannel => Source is MelmevoDataFile.VbbFile.ChannelDefinition sourceAsVbbChannelDefinition && sourceAsVbbChannelDefinition.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier && IsVbbChannelKeySpeed(sourceAsVbbChannelDefinition.Id, sourceAsVbbChannelDefinition.Key);
        private bool IsVbbChannelKeySpeed(ushort id, string key) => id == 260 || key.StartsWith("{C9BA6564-57B7-4F8A-983C-10DAECA2E3DB}");
        #endregion private method

        public bool Evaluate(VBoxType vboxType, MelmevoDataFile.VbbFile vbb, MemoryMappedViewAccessor accessor, MelmevoDataFile.VbbFile.ChannelGroupDefinition gpsGroup, List<MelmevoDataFile.VbbFile.ChannelGroupDefinition> canGroups, List<(int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>)> sampleRecords, int currentIndex, double gpsSampleRateHz, AccelerationState accelerationState, double maximumEventTime, double distance, double oldDistance, bool isFirstPass = false)
        {
            bool eventTriggered = false;
            SplitDescription = string.Empty;

            // Record times are offset by the sample's day index times 864000000, one day in these
            // record units. So times stay increasing across midnight.
            double time = vbb.GetRecordTimeInMilliseconds(sampleRecords[currentIndex].Item2) + sampleRecords[currentIndex].Item1 * 864000000.0;
            // This reads the previous record, so currentIndex must be at least 1.
            double oldTime = vbb.GetRecordTimeInMilliseconds(sampleRecords[currentIndex - 1].Item2) + sampleRecords[currentIndex - 1].Item1 * 864000000.0;
            BrakeTriggerEvent = BrakeTriggerEventType.None;

            if (Condition == TriggerCondition.Immediately)
            {
                // This throws on a null accelerationState when the acceleration type is other than
                // Any.
                eventTriggered = acceleration == AccelerationType.Any || acceleration == accelerationState.AccelerationType;
                if (eventTriggered) EventTime = time;
            }
            else if (Source is MelmevoDataFile.VbbFile.ChannelDefinition sourceAsVbbChannelDefinition)
            {
                eventTriggered = EvaluateVbbData(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, sourceAsVbbChannelDefinition, time, oldTime, maximumEventTime, isFirstPass);
            }
            else if (Source is MelmevoDataFile.VbbFile.AscChannelDefinition sourceAsAscVbbChannelDefinition)
            {
                eventTriggered = EvaluateAscVbbData(vboxType, vbb, currentIndex, gpsSampleRateHz, sourceAsAscVbbChannelDefinition, time, oldTime, maximumEventTime, isFirstPass);
            }
            else if (Source is SplitType)
            {
                eventTriggered = EvaluateSplits(vbb, gpsGroup, sampleRecords, currentIndex, time, oldTime);
            }
            else if (Source is ConditionType)
            {
                eventTriggered = EvaluateCondition(time, accelerationState);
            }
            else if (Source is MelmevoChannel melmevoChannel)
            {
                switch (melmevoChannel.StandardChannel)
                {
                    case VBoxChannel.Speed:
                        // This uses the GPS group's channel with id 260, the same id
                        // IsVbbChannelKeySpeed treats as speed. It throws if that channel is
                        // missing.
                        eventTriggered = EvaluateVbbData(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, gpsGroup.Channels.First(c => c.Channel.Id == 260).Channel, time, oldTime, maximumEventTime, isFirstPass);
                        break;
                    case VBoxChannel.Distance:
                        eventTriggered = Evaluate(distance, oldDistance, time, oldTime, maximumEventTime);
                        break;
                    case VBoxChannel.TimeSinceMidnight:
                        // Elapsed time is divided by 10000 to convert record units to seconds,
                        // measured from the day-adjusted test start.
                        eventTriggered = Evaluate((time - (TestStartTime + TestStartDayCount * 864000000.0)) / 10000.0,
                            (oldTime - (TestStartTime + TestStartDayCount * 864000000.0)) / 10000.0,
                            time, oldTime, maximumEventTime);
                        break;
                    case VBoxChannel.BrakeTrigger:
                        MelmevoDataFile.VbbFile.ChannelDefinition brakeTriggerFlagChannel = canGroups.FirstOrDefault(cg => cg.Id == 40)?.Channels?.FirstOrDefault(c => c.Channel.Id == 0x2800)?.Channel;
                        if (brakeTriggerFlagChannel != null) eventTriggered = EvaluateVbbData(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, brakeTriggerFlagChannel, time, oldTime, maximumEventTime, isFirstPass);
                        break;
                    case VBoxChannel.CANChannel:
                        switch (melmevoChannel.StandardChannel2)
                        {
                            case VBoxChannel2.GPSChannel:
                                // A GPS-backed CAN channel is matched by name in the additional
                                // channels. It throws if none matches.
                                eventTriggered = EvaluateVbbData(vboxType, vbb, accessor, gpsGroup, canGroups, sampleRecords, currentIndex, gpsSampleRateHz, gpsGroup.AdditionalChannels.First(c => string.Equals(c.Channel.Name, melmevoChannel.Name)).Channel, time, oldTime, maximumEventTime, isFirstPass);
                                break;
                            default:
                                throw new NotImplementedException($"{melmevoChannel.StandardChannel2} not implemented for VBB files");
                        }

                        break;
                    default:
                        throw new NotImplementedException($"{melmevoChannel.StandardChannel} not implemented for VBB files");
                }
            }

            // check time before true before delay.
            // This follows the logic of (100 ms) wait for [x] rpm to go true. This value must remain valid for 100 ms prior to allowing the test to start. If the value goes False at any point in the 100 ms, the 100 ms timer must reinitialise all over again.
            // This may not be the 100% logic intended, but it's the easiest to implement at this time.
            // Further down the track, we may want to bitwise-AND the states together
            // so that all conditions get checked (eg, if an RPM wait and delay wait occur concurrently).
            if (TimeBeforeTrue != 0)
            {
                if (eventTriggered)
                {
                    if (InitialTrueTime != InitialTrueTime)
                        InitialTrueTime = EventTime;

                    if (time - InitialTrueTime < TimeBeforeTrue)
                        eventTriggered = false;
                    else
                        EventTime = InitialTrueTime + TimeBeforeTrue;
                }
                else
                {
                    InitialTrueTime = double.NaN;
                }
            }

            if (DelayBeforeRaisingCondition != 0)
            {
                if (eventTriggered || DelayConditionTriggerTime == DelayConditionTriggerTime || InitialTrueTime == InitialTrueTime)
                {
                    if (DelayConditionTriggerTime != DelayConditionTriggerTime)
                    {
                        // Store the event time from the data before it is modified so we can initialize the t2 split clock to recorded time
                        InitialDelayConditionTriggerTime = EventTime;

                        DelayConditionTriggerTime = EventTime;
                    }

                    if (time - DelayConditionTriggerTime < DelayBeforeRaisingCondition)
                    {
                        eventTriggered = false;
                    }
                    else
                    {
                        if (TimeBeforeTrue != 0)
                        {
                            // InitialTrueCondition is not NaN, don't reset actual rpm time
                        }
                        else
                        {
                            eventTriggered = true;
                            EventTime = DelayConditionTriggerTime + DelayBeforeRaisingCondition;
                            DelayConditionTriggerTime = double.NaN;
                            InitialDelayConditionTriggerTime = double.NaN;
                        }
                    }
                }
            }

            Description = eventTriggered ? $"{SourceDescription}{(string.IsNullOrEmpty(SplitDescription) ? "" : $" ({SplitDescription})")}" : string.Empty;
            // Unlike the sample path, this does not set EventOccurredOnPreviousDay.
            if (!eventTriggered) EventTime = double.NaN;
            return eventTriggered;
        }

        private bool EvaluateSplits(MelmevoDataFile.VbbFile vbb, MelmevoDataFile.VbbFile.ChannelGroupDefinition gpsGroup, List<(int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>)> sampleRecords, int currentIndex, double time, double oldTime)
        {
            // First throws if latitude or longitude is missing. Only altitude is optional.
            MelmevoDataFile.VbbFile.ChannelDefinition latitude = gpsGroup.Channels.First(c => c.Channel.Id == 258)?.Channel;
            MelmevoDataFile.VbbFile.ChannelDefinition longitude = gpsGroup.Channels.First(c => c.Channel.Id == 259)?.Channel;
            MelmevoDataFile.VbbFile.ChannelDefinition altitude = gpsGroup.Channels.FirstOrDefault(c => c.Channel.Id == 262)?.Channel;
            // Altitude with group id 0 is treated as absent and read as 0.
            bool noAltitude = altitude == null || altitude.GroupId == 0;

            return EvaluateSplits(gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, latitude), gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, longitude), noAltitude ? 0 : gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, altitude), gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, latitude), gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, longitude), noAltitude ? 0 : gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, altitude), time, oldTime);
        }

        private bool EvaluateAscVbbData(VBoxType vboxType, MelmevoDataFile.VbbFile vbb, int currentIndex, double gpsSampleRateHz, MelmevoDataFile.VbbFile.AscChannelDefinition channel, double time, double oldTime, double maximumEventTime, bool isFirstPass = false)
        {
            var testDayCountStartAndEndTimes = vbb.GetStartAndEndTimeIncludingDayCount();
            var testDayCountStartTime = testDayCountStartAndEndTimes.Item1;

            // Both times are divided by 10000 to convert record units to seconds.
            double timeInIntervalsSinceMidnight = time / 10000.0;
            double oldTimeInIntervalsSinceMidnight = oldTime / 10000.0;

            double valueInput = isFirstPass ? 0 : channel.GetValueAt(timeInIntervalsSinceMidnight, testDayCountStartTime);
            double oldValueInput = isFirstPass ? 0 : channel.GetValueAt(oldTimeInIntervalsSinceMidnight, testDayCountStartTime);
            bool eventTriggered = Evaluate(valueInput, oldValueInput, time, oldTime, maximumEventTime);

            return eventTriggered;
        }

        private bool EvaluateVbbData(VBoxType vboxType, MelmevoDataFile.VbbFile vbb, MemoryMappedViewAccessor accessor, MelmevoDataFile.VbbFile.ChannelGroupDefinition gpsGroup, List<MelmevoDataFile.VbbFile.ChannelGroupDefinition> canGroups, List<(int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>)> sampleRecords, int currentIndex, double gpsSampleRateHz, MelmevoDataFile.VbbFile.ChannelDefinition channel, double time, double oldTime, double maximumEventTime, bool isFirstPass = false)
        {
            bool eventTriggered = false;

            // This flag channel is redirected to GPS channel id 284. It gives up with false when
            // that channel is missing.
            if (channel.GroupId == 40 && channel.Id == 0x2800)
            {
                channel = gpsGroup.Channels.FirstOrDefault(c => c.Channel.Id == 284)?.Channel;
                if (channel == null) return eventTriggered;
            }

            if (channel.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier)
            {
                double valueInput = isFirstPass ? 0 : gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item2, channel);
                double oldValueInput = isFirstPass ? 0 : gpsGroup.GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item2, channel);

                // If we are checking for the minimum speed and the sample gap is not one sample period, set the old time to now
                if (IsVbbChannelKeySpeed(channel.Id, channel.Key))
                {
                    // In these units, one sample period is 10000 / rate. For example, at 10 Hz it
                    // is 1000. Any other gap collapses the old time for minimum-speed triggers.
                    if (Value == SpeedConstants.MinimumGpsSpeedKilometresPerHour && !(gpsSampleRateHz == 0))
                        if (Maths.Compare(time - oldTime, 10000.0 / gpsSampleRateHz) != ValueIs.Equal)
                            oldTime = time;
                }

                if (Evaluate(valueInput, oldValueInput, time, oldTime, maximumEventTime))
                {
                    eventTriggered = true;

                    if (IsVbbChannelKeySpeed(channel.Id, channel.Key))
                    {
                        if (Value == SpeedConstants.MinimumGpsSpeedKilometresPerHour) EventTime = time;
                        // This writes the field directly, getting past the write-once setter, so
                        // the current record time wins.
                        if (EndSpeedOverridden) eventTime = time;
                    }
                    else
                    {
                        if (channel.Id == 0x11C) BrakeTriggerEvent = BrakeTriggerEventType.TriggerEventTime;
                    }
                }
            }
            else
            {
                for (int n = 0; n < canGroups.Count; n++)
                {
                    if (canGroups[n].Id == channel.GroupId)
                    {
                        // A record with no readings for this group is skipped. With the first
                        // reading, the previous value comes from the last reading of the previous
                        // record.
                        if (sampleRecords[currentIndex].Item3[n].Item2?.Count > 0)
                        {
                            double valueInput = isFirstPass ? 0 : canGroups[n].GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item3[n].Item2[0], channel);

                            double oldValueInput;
                            if (sampleRecords[currentIndex - 1].Item3[n].Item2?.Count > 0)
                            {
                                oldValueInput = isFirstPass ? 0 : canGroups[n].GetChannelValueAsDouble(vbb, sampleRecords[currentIndex - 1].Item3[n].Item2[sampleRecords[currentIndex - 1].Item3[n].Item2.Count - 1], channel);
                            }
                            else
                            {
                                // If the previous record has no readings, the group's prior record
                                // in the file is used. If there is none, 0 is used.
                                oldValueInput = canGroups[n].CanMove(-1) ? canGroups[n].GetChannelValueAsDouble(vbb, canGroups[n].GetGroupRecord(canGroups[n].AtOffset(-1), accessor), channel) : 0;
                            }

                            eventTriggered = Evaluate(valueInput, oldValueInput, time, oldTime, maximumEventTime);

                            // Each later reading within the record is compared with the one before
                            // it. Only the last comparison decides the result, so an earlier hit
                            // is overwritten.
                            for (int i = 1; i < sampleRecords[currentIndex].Item3[n].Item2.Count; i++)
                            {
                                valueInput = isFirstPass ? 0 : canGroups[n].GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item3[n].Item2[i], channel);
                                oldValueInput = isFirstPass ? 0 : canGroups[n].GetChannelValueAsDouble(vbb, sampleRecords[currentIndex].Item3[n].Item2[i - 1], channel);

                                eventTriggered = Evaluate(valueInput, oldValueInput, time, oldTime, maximumEventTime);
                            }
                        }

                        if (eventTriggered)
                        {
                            if (channel.GroupId == 0x28)
                            {
                                if (channel.Id == 0x2800)
                                    BrakeTriggerEvent = BrakeTriggerEventType.BrakeTriggerFlag;
                            }
                        }
                    }
                }
            }

            return eventTriggered;
        }

        public void SetInitialValue(MelmevoDataFile.VbbFile vbb, MelmevoDataFile.VbbFile.ChannelGroupDefinition gpsGroup, List<MelmevoDataFile.VbbFile.ChannelGroupDefinition> canGroups, List<(int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>)> sampleRecords, int currentIndex, double distance, double oldDistance, double eventTime)
        {
            if (AutoIncrementValue && this.Value != 0)
            {
                double initialValue = Math.Round(GetExactValue(vbb, sampleRecords[currentIndex], sampleRecords[currentIndex - 1], gpsGroup, canGroups, distance, oldDistance, eventTime), 5);

                if (initialValue < SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    if (Source is MelmevoDataFile.VbbFile.ChannelDefinition channel)
                    {
                        if (IsVbbChannelKeySpeed(channel.Id, channel.Key)) initialValue = 0;
                    }
                }

                if (initialValue == initialValue)
                {
                    if (RoundAutoIncrementValueToNearestDivisor)
                    {
                        // This follows the same divisor banding as the sample-based
                        // SetInitialValue, for example a start of 47 and a step of 10 gives a band
                        // of 40 to 50.
                        int divisor = (int)(initialValue / Value);

                        double roundedNumber = divisor * Value;

                        if (roundedNumber != initialValue)
                        {
                            ActualUpValue = roundedNumber + Value;
                            ActualDownValue = roundedNumber;

                            SetUpDownValues();
                            return;
                        }
                    }

                    ActualUpValue = initialValue + Value;
                    ActualDownValue = initialValue - Value;

                    SetUpDownValues();
                }
            }
            else
            {
                if (Condition == TriggerCondition.OutsideTolerance)
                {
                    double initialValue = GetExactValue(vbb, sampleRecords[currentIndex], sampleRecords[currentIndex - 1], gpsGroup, canGroups, distance, oldDistance, eventTime);

                    if (initialValue == initialValue)
                    {
                        ActualUpValue = initialValue + Value;
                        ActualDownValue = initialValue - Value;
                        SetUpDownValues();
                    }
                }
            }
        }

        private double GetExactValue(MelmevoDataFile.VbbFile vbb, (int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>) data, (int, MelmevoDataFile.VbbFile.GroupRecord, List<(int, List<MelmevoDataFile.VbbFile.GroupRecord>)>) oldData, MelmevoDataFile.VbbFile.ChannelGroupDefinition gpsGroup, List<MelmevoDataFile.VbbFile.ChannelGroupDefinition> canGroups, double distance, double oldDistance, double eventTime)
        {
            double exactValue = double.NaN;

            if (Source is MelmevoDataFile.VbbFile.ChannelDefinition channel)
            {
                if (channel.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier)
                {
                    exactValue = InterpolateValues ? Maths.FindExactValue(vbb.GetRecordTimeInMilliseconds(data.Item2), vbb.GetRecordTimeInMilliseconds(oldData.Item2), eventTime, gpsGroup.GetChannelValueAsDouble(vbb, data.Item2, channel), gpsGroup.GetChannelValueAsDouble(vbb, oldData.Item2, channel)) : gpsGroup.GetChannelValueAsDouble(vbb, data.Item2, channel);
                }
                else
                {
                    for (int i = 0; i < canGroups.Count; i++)
                    {
                        if (canGroups[i].Id == channel.GroupId)
                        {
                            // Readings are paired by index with the previous record. Only the last
                            // pair's value is kept. A reading with no partner is used as it is.
                            for (int j = 0; j < data.Item3[i].Item2.Count; j++)
                                exactValue = InterpolateValues && j < oldData.Item3[i].Item2.Count ? Maths.FindExactValue(vbb.GetRecordTimeInMilliseconds(data.Item3[i].Item2[j]), vbb.GetRecordTimeInMilliseconds(oldData.Item3[i].Item2[j]), eventTime, canGroups[i].GetChannelValueAsDouble(vbb, data.Item3[i].Item2[j], channel), canGroups[i].GetChannelValueAsDouble(vbb, oldData.Item3[i].Item2[j], channel)) : canGroups[i].GetChannelValueAsDouble(vbb, data.Item3[i].Item2[j], channel);
                            break;
                        }
                    }
                }
            }
            else if (Source is MelmevoChannel rc)
            {
                switch (rc.StandardChannel)
                {
                    case VBoxChannel.Distance:
                        exactValue = InterpolateValues ? Maths.FindExactValue(vbb.GetRecordTimeInMilliseconds(data.Item2), vbb.GetRecordTimeInMilliseconds(oldData.Item2), eventTime, distance, oldDistance) : distance;
                        break;
                    case VBoxChannel.TimeSinceMidnight:
                        int dataTime = vbb.GetRecordTimeInMilliseconds(data.Item2);
                        int oldDataTime = vbb.GetRecordTimeInMilliseconds(oldData.Item2);
                        // Elapsed seconds are (record time - test start) / 10000. No day offset is
                        // applied here.
                        exactValue = InterpolateValues ? Maths.FindExactValue(dataTime, oldDataTime, eventTime, (dataTime - TestStartTime) / 10000.0, (oldDataTime - TestStartTime) / 10000.0) : (dataTime - TestStartTime) / 10000.0;
                        break;
                    default:
                        throw new NotImplementedException($"GetExactValue() : {rc.StandardChannel} not implemented for VBB files");
                }
            }

            return exactValue;
        }

        private void Initialize(MelmevoDataFile.VbbFile.IChannelDefinition source, TriggerCondition condition, double value, double timeBeforeTrue, bool autoIncrementValue, bool interpolateValues)
        {
            InterpolateValues = interpolateValues;
            Source = source;
            Condition = condition;
            Value = value;
            TimeBeforeTrue = timeBeforeTrue;
            AutoIncrementValue = autoIncrementValue;
            IsZeroSpeedCondition = false;
            InitialTrueTime = double.NaN;
            DelayConditionTriggerTime = double.NaN;
            initialDelayConditionTriggerTime = double.NaN;
            IsOutsideToleranceCondition = condition == TriggerCondition.OutsideTolerance;
            SourceDescription = source.Name;

            if (!autoIncrementValue)
            {
                if (source is MelmevoDataFile.VbbFile.ChannelDefinition channel)
                {
                    if (IsVbbChannelKeySpeed(channel.Id, channel.Key))
                    {
                        // Unlike the channel-based Initialize, this keeps no
                        // EndSpeedRequestedByUser and does not exempt increasing or decreasing
                        // conditions.
                        if (value < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                        {
                            Value = SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                            IsZeroSpeedCondition = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The difference is rounded to one more decimal place than checked, then compared with
        /// 10^-places. For example, with 2 places, 0.0994 rounds to 0.099, which is below 0.01 and
        /// so counts as equal.
        /// </summary>
        internal static bool RoundEquals(double value1, double value2, int decimalPlacesToCheck = 2) => Math.Round(Math.Abs(value1 - value2), decimalPlacesToCheck + 1, MidpointRounding.AwayFromZero) < 1 * Math.Pow(10, -decimalPlacesToCheck);
    }
}
