/*
 * Models one line condition of a multiple-runs test: a channel or gate, a mode (Every, At or
 * Between) and one or two thresholds, turned into TestCondition objects, result-column binding
 * names and column captions. Thresholds are stored in base units in value and value2, while Value
 * and Value2 convert to and from the selected channel's user unit, so those setters ignore writes
 * until a channel is set. Setting ConditionMode or ConditionChannel adjusts thresholds, the
 * result-column aggregate mode or the mode itself, and raises PropertyChanged for each affected
 * property. OnDeserialized fills in a missing id, channel and result columns after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.Utilities;
using MelmevoChannel = Melmevo.DataSource.MelmevoChannel;
using VBoxChannel = Melmevo.DataSource.VBoxChannel;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    [DataContract]
    public class LineCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the floor for the threshold in Every mode: the ConditionMode setter, the Value
        /// setter and the Condition getter each raise a smaller threshold to this value.
        /// </summary>
        private const double MinimumLineConditionEveryValueInBaseUnit = 0.01; // In order to avoid -ve distance values in result file (INTAX-102)

        /// <summary>
        /// Built lazily by ConditionModes and not serialized, so it is rebuilt from the enum after
        /// loading.
        /// </summary>
        private Dictionary<TestConditionMode, string> conditionModes;

        [DataMember]
        private TestConditionMode conditionMode = TestConditionMode.Every;

        [DataMember]
        private TestConditionType conditionType;

        [DataMember]
        private ChannelOrGate conditionChannel;

        [DataMember]
        private System.Collections.Generic.List<ResultColumnInfo> resultColumnsList;

        /// <summary>
        /// The first threshold, always held in base units; Value converts it to the channel's user
        /// unit for display.
        /// </summary>
        [DataMember]
        private double value;
        
        /// <summary>
        /// The second threshold, used only in Between mode and held in base units like value.
        /// </summary>
        [DataMember]
        private double value2;

        /// <summary>
        /// Identifies this condition in generated TestCondition objects through SourceDescription,
        /// so it must stay stable while conditions are matched back to this line.
        /// </summary>
        [DataMember]
        private Guid id;

        /// <summary>
        /// Not a data member, so it is false again after deserialization.
        /// </summary>
        private bool inColumn;

        public LineCondition()
        {
            // Default threshold is 10 in the user's speed unit, converted to base units to match
            // the default Speed channel set below.
            this.value = CommonFunctions.Instance.ConvertToBaseUnit(10, ParameterUnitType.Speed);
            this.id = Guid.NewGuid();
            // The channel is assigned before InitialiseResultColumnChannelAndMode runs, because
            // that method reads ConditionChannel.Channel to pick the default result column.
            this.conditionChannel = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Speed), null), null);
            this.InitialiseResultColumnChannelAndMode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool InColumn
        {
            get
            {
                return this.inColumn;
            }

            set
            {
                this.inColumn = value;
            }
        }

        public TestConditionMode ConditionMode
        {
            get
            {
                return this.conditionMode;
            }

            set
            {
                // Reassigning the current mode does nothing, so threshold adjustments and events
                // only happen on a real change.
                if (this.conditionMode != value)
                {
                    this.conditionMode = value;
                    this.PropertyChanged.Raise(this, "ConditionMode");

                    // For example, switching from At with value 0 to Every raises value to 0.01,
                    // since Every with 0 would produce no condition.
                    if (this.conditionMode == TestConditionMode.Every && this.value < MinimumLineConditionEveryValueInBaseUnit)
                    {
                        this.value = MinimumLineConditionEveryValueInBaseUnit;
                        this.PropertyChanged.Raise(this, "Value");
                    }
                    else if (this.conditionMode == TestConditionMode.At && this.value == MinimumLineConditionEveryValueInBaseUnit)
                    {
                        this.value = 0;
                        this.PropertyChanged.Raise(this, "Value");
                    }
                    else if (this.conditionMode == TestConditionMode.Between)
                    {
                        this.value = 0;
                        this.PropertyChanged.Raise(this, "Value");
                        this.Value2 = 10;
                    }

                    // Between results are aggregated as the change across the range (Delta); the
                    // other modes read the value at the trigger point.
                    if (this.conditionMode == TestConditionMode.Between)
                    {
                        this.resultColumnsList.ForEach(c => { c.Mode = eAggregateMode.Delta; });
                    }
                    else
                    {
                        this.resultColumnsList.ForEach(c => { c.Mode = eAggregateMode.Value; });
                    }

                    // Value2Valid depends only on the mode, so bound controls are notified here
                    // after every mode change.
                    this.PropertyChanged.Raise(this, "Value2Valid");
                }
            }
        }

        public Dictionary<TestConditionMode, string> ConditionModes
        {
            get
            {
                if (this.conditionModes == null)
                {
                    // Maps every TestConditionMode member to its localised text, so it can back a
                    // selection list directly.
                    this.conditionModes = Enum.GetValues(typeof(TestConditionMode)).Cast<TestConditionMode>().ToDictionary(c => c, d => d.LocalisedString());
                }

                return this.conditionModes;
            }
        }

        public System.Collections.Generic.List<ResultColumnInfo> ResultColumnsList
        {
            get
            {
                // An empty list is treated like a missing one and refilled with the default
                // column, so this getter never returns an empty list.
                if (this.resultColumnsList == null || this.resultColumnsList.Count == 0)
                {
                    this.InitialiseResultColumnChannelAndMode();
                }

                return this.resultColumnsList;
            }
        }

        public ChannelOrGate ConditionChannel
        {
            get
            {
                return this.conditionChannel;
            }

            set
            {
                // After a new channel or gate is set, ValueValid is re-evaluated; a gate or CALC
                // channel cannot take a numeric threshold, so the mode is forced to At, which the
                // ConditionMode setter then handles.
                if (this.conditionChannel != value)
                {
                    this.conditionChannel = value;
                    this.PropertyChanged.Raise(this, "ConditionChannel");
                    this.PropertyChanged.Raise(this, "ValueValid");
                    if (this.ValueValid == false)
                    {
                        this.ConditionMode = TestConditionMode.At;
                    }
                }
            }
        }

        public Melmevo.VBOXTestSuite.PluginBase.Settings.SettingsBase Parent { get; set; }

        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Builds the column header: "@" followed by the formatted threshold, for example "@" plus
        /// the formatted 50 with its unit for At at 50. Every needs lineValue, the threshold of the
        /// particular line, and returns null without it; Between shows "low-high" with the unit
        /// only after the upper bound. Gates and CALC channels use the channel description instead.
        /// </summary>
        public Core.ResourceMapper GetColumnCaption(double? lineValue)
        {
            if (this.ConditionChannel?.Channel != null && this.ConditionChannel.Channel.StandardChannel2 != Melmevo.DataSource.VBoxChannel2.CALC)
            {
                if (this.conditionMode == TestConditionMode.At)
                {
                    return new Core.ResourceMapper(string.Format("{0}@{1}", string.Empty, CommonFunctions.Instance.GetFormattedValueWithUnits(this.value, this.ConditionChannel.Channel)));
                }
                else if (this.conditionMode == TestConditionMode.Every && lineValue != null)
                {
                    return new Core.ResourceMapper(string.Format("{0}@{1}", string.Empty, CommonFunctions.Instance.GetFormattedValueWithUnits(lineValue.Value, this.ConditionChannel.Channel)));
                }
                else if (this.conditionMode == TestConditionMode.Between)
                {
                    return new Core.ResourceMapper(string.Format("{0}@{1}", string.Empty, CommonFunctions.Instance.GetFormattedValue(this.value, this.ConditionChannel.Channel) + "-" + CommonFunctions.Instance.GetFormattedValueWithUnits(this.value2, this.ConditionChannel.Channel)));
                }
            }
            else
            {
                // The format with an empty first argument always yields "@" followed by the
                // description, or just "@" when no channel is set.
                return new Core.ResourceMapper(string.Format("{0}@{1}", string.Empty, this.ConditionChannel?.Description ?? string.Empty));
            }

            return null;
        }

        /// <summary>
        /// Raw base-unit threshold, used by GetBindingPropertyNameForColumn so that column names do
        /// not depend on the user's display unit.
        /// </summary>
        internal double ValueInBaseUnit
        {
            get
            {
                return this.value;
            }
        }

        internal double Value2InBaseUnit
        {
            get
            {
                return this.value2;
            }
        }

        public double Value
        {
            get
            {
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.value, this.ConditionChannel.Channel);
                }

                return this.value;
            }

            // Writes without a channel are silently ignored, because there is no unit to convert
            // from.
            set
            {
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    this.value = CommonFunctions.Instance.ConvertToBaseUnit(value, this.ConditionChannel.Channel);

                    // The Every floor is applied after conversion, so it is checked in base units.
                    if (this.conditionMode == TestConditionMode.Every && this.value < MinimumLineConditionEveryValueInBaseUnit)
                    {
                        this.value = MinimumLineConditionEveryValueInBaseUnit;
                    }

                    this.PropertyChanged.Raise(this, "Value");
                }
            }
        }
        
        public double Value2
        {
            get
            {
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.value2, this.ConditionChannel.Channel);
                }

                return this.value2;
            }

            set
            {
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    this.value2 = CommonFunctions.Instance.ConvertToBaseUnit(value, this.ConditionChannel.Channel);
                    this.PropertyChanged.Raise(this, "Value2");
                }
            }
        }

        /// <summary>
        /// Produces the trigger conditions for this line lazily. Every yields one auto-repeating
        /// condition at each multiple of the threshold and yields nothing when the threshold is 0;
        /// At yields one condition from the channel, a Strike trigger for CALC channels, or the
        /// gate's split condition; Between yields two, one at each bound. SourceDescription carries
        /// the id so results can be traced back to this line.
        /// </summary>
        public IEnumerable<Melmevo.TestConditions.TestCondition> Condition
        {
            get
            {
                // Don't create a condition if the channel's not set
                if (this.conditionChannel != null)
                {
                    // Check channel to determine additional attributes of the resulting condition
                    if (this.conditionMode == TestConditionMode.Every)
                    {
                        if (this.value != 0)
                        {
                            // INTAX-102: need a 'special case' for Distance to avoid -ve values when result type is 'Distance Run'
                            double conditionValue;
                            // A nonzero value below the floor, such as a negative one, is replaced
                            // with 0.01 here as well, in case the field was set without passing
                            // through the setters.
                            if (this.value < MinimumLineConditionEveryValueInBaseUnit)
                            {
                                conditionValue = MinimumLineConditionEveryValueInBaseUnit;
                            }
                            else
                            {
                                conditionValue = this.value;
                            }

                            // Add a test condition that is associated with GUI
                            Melmevo.TestConditions.TestCondition condition = null;
                            if (this.conditionChannel.Channel != null)
                            {
                                condition = new Melmevo.TestConditions.TestCondition(this.conditionChannel.Channel.Channel, conditionValue, true, true)
                                {
                                    RoundAutoIncrementValueToNearestDivisor = true
                                };
                            }

                            if (condition != null)
                            {
                                condition.SourceDescription = this.id.ToString();
                                yield return condition;
                            }
                        }
                    }
                    else if (this.conditionMode == TestConditionMode.At)
                    {
                        Melmevo.TestConditions.TestCondition condition = null;
                        if (this.conditionChannel.Channel != null)
                        {
                            if (this.conditionChannel.Channel.StandardChannel2 == Melmevo.DataSource.VBoxChannel2.CALC)
                            {
                                // CALC channels have no value to trigger on, so an immediate
                                // trigger on the Strike channel is used instead.
                                condition = new Melmevo.TestConditions.TestCondition(new MelmevoChannel(string.Empty, 0, Melmevo.DataSource.VBoxChannel2.Strike), Melmevo.TestConditions.TriggerCondition.Immediately, 0, true);
                            }
                            else
                            {
                                condition = new Melmevo.TestConditions.TestCondition(this.conditionChannel.Channel.Channel, this.value, false, true);
                            }
                        }
                        else if (this.conditionChannel.Gate != null)
                        {
                            condition = this.conditionChannel.Gate.SplitCondition;
                        }

                        if (condition != null)
                        {
                            condition.SourceDescription = this.id.ToString();
                            yield return condition;
                        }
                    }
                    else if (conditionMode == TestConditionMode.Between)
                    {
                        Melmevo.TestConditions.TestCondition condition = new Melmevo.TestConditions.TestCondition(this.conditionChannel.Channel.Channel, this.value, false, true);
                        // The "1_" and "2_" prefixes tell the lower and upper bound conditions of
                        // the same line apart while both still carry this id.
                        condition.SourceDescription = "1_" + this.id.ToString();
                        yield return condition;

                        Melmevo.TestConditions.TestCondition condition2 = new Melmevo.TestConditions.TestCondition(this.conditionChannel.Channel.Channel, this.value2, false, true);
                        condition2.SourceDescription = "2_" + this.id.ToString();
                        yield return condition2;
                    }
                }
            }
        }

        public bool ValueValid
        {
            get
            {
                // We can specify a value for Speed, Distance & Time channels but not Gates.
                return this.ConditionChannel == null || (this.ConditionChannel.Gate == null && (this.ConditionChannel.Channel == null || this.ConditionChannel.Channel.StandardChannel2 != Melmevo.DataSource.VBoxChannel2.CALC));
            }
        }

        public bool Value2Valid
        {
            get
            {
                return this.conditionMode == TestConditionMode.Between;
            }
        }

        /// <summary>
        /// Builds the name used to bind a result column. With key "Speed", At gives "Speed_" plus
        /// the rounded threshold; Between gives the key, the rounded lower bound, "_" and the
        /// rounded upper bound; Every gives "Speed_20" for propertyValue 20, or just "Speed" when
        /// it is null. A counter of 2 adds "_2", and the result is passed through
        /// RemoveInvalidFileNameCharacters.
        /// </summary>
        internal string GetBindingPropertyNameForColumn(double? propertyValue = null, int? ctr = null)
        {
            if (this.ConditionChannel == null)
            {
                return null;
            }

            string newColumnName;
            if (this.ConditionMode == TestConditionMode.Between)
            {
                newColumnName = this.ConditionChannel.Key.Trim() + CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(this.ValueInBaseUnit, this.ConditionChannel.Channel) + "_" + CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(this.Value2InBaseUnit, this.ConditionChannel.Channel);
            }
            else if (this.ConditionMode == TestConditionMode.At)
            {
                newColumnName = this.ConditionChannel.Key.Trim() + "_" + CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(this.ValueInBaseUnit, this.ConditionChannel.Channel);
            }
            else
            {
                newColumnName = this.ConditionChannel.Key.Trim() + (propertyValue != null ? "_" + propertyValue.Value : string.Empty);
            }

            if (ctr != null)
            {
                newColumnName = newColumnName + "_" + ctr.Value;
            }

            return newColumnName.RemoveInvalidFileNameCharacters();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            LineCondition objLineCondition = obj as LineCondition;
            if (objLineCondition == null)
            {
                return false;
            }

            // Thresholds are compared after rounding to two decimals, so values that differ only
            // beyond that count as equal; the channel is compared with the == operator on
            // ChannelOrGate.
            return this.conditionChannel == objLineCondition.conditionChannel &&
                this.conditionMode == objLineCondition.conditionMode &&
                Melmevo.Core.Maths.Round(this.value, 2) == Melmevo.Core.Maths.Round(objLineCondition.value, 2) &&
                Melmevo.Core.Maths.Round(this.value2, 2) == Melmevo.Core.Maths.Round(objLineCondition.value2, 2);
        }

        public override int GetHashCode()
        {
            // Uses the mode, the channel's hash and the rounded first threshold, all of which
            // Equals also compares, so equal conditions get equal hashes; value2 is left out,
            // which only widens collisions.
            return (this.conditionMode.ToString() + (this.conditionChannel != null ? this.conditionChannel.GetHashCode().ToString() : string.Empty) + Melmevo.Core.Maths.Round(this.value, 2)).GetHashCode();
        }
        
        /// <summary>
        /// Repairs a freshly loaded instance: data saved without an id gets a new one, and data
        /// saved without a ChannelOrGate gets one built from the older conditionType field. Result
        /// columns are filled last because the default column depends on the restored channel.
        /// </summary>
        internal void OnDeserialized(StreamingContext context)
        {
            if (this.id.Equals(Guid.Empty))
            {
                this.id = Guid.NewGuid();
            }

            if (this.conditionChannel == null)
            {
                // Prior to 1.2.14, conditions were stored using an enum, not 'ChannelOrGate' class members
                switch (this.conditionType)
                {
                    case TestConditionType.Speed:

                        this.conditionChannel = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Speed), null), null);
                        break;
                    case TestConditionType.Distance:
                        this.conditionChannel = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Distance), null), null);
                        break;
                    case TestConditionType.Time:
                        this.conditionChannel = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Time), null), null);
                        break;
                }
            }
            
            this.InitialiseResultColumnChannelAndMode();
        }

        /// <summary>
        /// Adds a single default result column only when the list is empty: Speed if the condition
        /// channel is Time, otherwise Time, with Delta aggregation for Between and Value for other
        /// modes. ConditionChannel must be non-null when this runs.
        /// </summary>
        private void InitialiseResultColumnChannelAndMode()
        {
            if (this.resultColumnsList == null)
            {
                this.resultColumnsList = new List<ResultColumnInfo>();
            }

            if (this.resultColumnsList.Count == 0)
            {
                var mode = eAggregateMode.Value;
                if (this.conditionMode == TestConditionMode.Between)
                {
                    mode = eAggregateMode.Delta;
                }

                if (this.ConditionChannel.Channel != null && this.ConditionChannel.Channel.StandardChannel == VBoxChannel.Time)
                {
                    this.resultColumnsList.Add(new ResultColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Speed), null), mode));
                }
                else
                {
                    this.resultColumnsList.Add(new ResultColumnInfo(new ChannelInfo(new MelmevoChannel(string.Empty, 0, (Melmevo.DataSource.VBoxChannel)VBoxChannel.Time), null), mode));
                }
            }
        }

        /// <summary>
        /// The constructor runs first, so the clone gets a new id and default columns, which the
        /// initializer then replaces; the channel object and result column list are shared with the
        /// source instance, not copied.
        /// </summary>
        internal LineCondition Clone()
        {
            return new LineCondition()
            {
                conditionMode = this.conditionMode,
                conditionChannel = this.conditionChannel,
                value = this.value,
                value2 = this.value2,
                resultColumnsList = this.resultColumnsList
            };
        }

        internal void RefreshUnit()
        {
        }
    }
}
