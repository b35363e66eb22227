/*
 * Holds the serialized, user-editable settings for a test whose runs start when speed rises above
 * a trigger speed while a chosen start channel rises to or past a minimum, and end when speed
 * falls below an end speed. Each public property wraps a DataMember field and raises a
 * property-changed notice only when the value actually changes. Choosing a start channel resets
 * the start threshold to a default that depends on the channel's units. The threshold is stored in
 * base units but read and entered through StartOnMinVal in user units. The settings also build the
 * report heading from the start channel, threshold and end speed, and reject a configuration that
 * has no start channel.
 */
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.R139Test.Properties;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.R139Test
{
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "This is the appropriate case.")]
    public class R139Settings : SettingsBase
    {
        /// <summary>
        /// Compared case-insensitively with the start channel's Units, so "daN", "DAN" and "dan"
        /// all count as this unit.
        /// </summary>
        private const string decimalNewtonUnit = "dan";

        /// <summary>
        /// Start threshold in base units. It is internal, and R139TestCondition reads it directly
        /// as its trigger value, bypassing the user-unit conversion done in StartOnMinVal.
        /// </summary>
        [DataMember]
        internal double startOnMinVal = 20;

        [DataMember]
        private ChannelInfo startOn;

        [DataMember]
        private bool filterForceAndDecel = true;

        /// <summary>
        /// Default 100. A run can only start while the speed channel is strictly greater than this
        /// value.
        /// </summary>
        [DataMember]
        private double minimumTriggerSpeed = 100;

        /// <summary>
        /// Default 15. A run ends as soon as speed is strictly less than this value.
        /// </summary>
        [DataMember]
        private double endSpeed = 15;

        [DataMember]
        private bool ignoreDecelAtLastForValidation;

        [DataMember]
        private ChannelInfo brakePressureChannel1;
        [DataMember]
        private ChannelInfo brakePressureChannel2;
        [DataMember]
        private ChannelInfo pedalStrokeChannel;

        /// <summary>
        /// Serialized under this field name but exposed as TimeBetweenRuns, so renaming the field
        /// changes the stored data member name. The same holds for minimumDistanceBetweenRuns and
        /// DistanceBetweenRuns.
        /// </summary>
        [DataMember]
        private double minimumTimeBetweenRuns;

        [DataMember]
        private bool timeSinceLastCompletedOrStartedRun;

        [DataMember]
        private ObservableCollection<PassCondition> temperatureChannels;

        [DataMember]
        private double minimumDistanceBetweenRuns;

        [DataMember]
        private bool maxBetweenTestRuns;

        public ChannelInfo StartOn
        {
            get
            {
                return startOn;
            }

            set
            {
                // A null value and an unchanged channel are both ignored, so clearing the channel
                // leaves the threshold alone. Any other change discards a threshold the user
                // entered earlier.
                if (startOn != value && value != null)
                {
                    startOn = value;
                    OnPropertyChanged(nameof(this.StartOn), false);

                    // The stored threshold falls back to 20, or to 2 when the new channel reports
                    // decimal newtons (20 / 10 = 2). The StartOnMinVal notice tells bindings that
                    // the displayed value changed as well.
                    startOnMinVal = 20;
                    if (IsStartOnChannelIsInDecimalNewton)
                    {
                        startOnMinVal = startOnMinVal / 10;
                    }

                    OnPropertyChanged(nameof(this.StartOnMinVal), false);
                }
            }
        }

        /// <summary>
        /// False when no channel is chosen, in which case the divide-by-10 step in the StartOn
        /// setter is skipped.
        /// </summary>
        internal bool IsStartOnChannelIsInDecimalNewton => startOn != null && String.Compare(startOn.Units, decimalNewtonUnit, ignoreCase: true) == 0;

        public bool FilterForceAndDecel
        {
            get
            {
                return filterForceAndDecel;
            }

            set
            {
                if (filterForceAndDecel != value)
                {
                    filterForceAndDecel = value;
                    OnPropertyChanged(nameof(this.FilterForceAndDecel), false);
                }
            }
        }

        public double StartOnMinVal
        {
            get
            {
                // Converts the stored base-unit value into the user unit that applies to the
                // current StartOn channel.
                return ConvertToUserUnit(startOnMinVal, StartOn, 1);
            }

            set
            {
                // The user value is compared with the stored value in user units.
                if (StartOnMinVal != value)
                {
                    // Stored back in base units, so the field, the heading and the start condition
                    // all work in a single unit.
                    startOnMinVal = ConvertToBaseUnit(value, StartOn, 1);
                    OnPropertyChanged(nameof(this.StartOnMinVal), false);
                }
            }
        }

        public bool IgnoreDecelAtLastForValidation
        {
            get
            {
                return ignoreDecelAtLastForValidation;
            }

            set
            {
                if (ignoreDecelAtLastForValidation != value)
                {
                    ignoreDecelAtLastForValidation = value;
                    OnPropertyChanged(nameof(this.IgnoreDecelAtLastForValidation), false);
                }
            }
        }

        public double MinimumTriggerSpeed
        {
            get { return minimumTriggerSpeed; }
            set
            {
                if (minimumTriggerSpeed != value)
                {
                    minimumTriggerSpeed = value;
                    OnPropertyChanged(nameof(MinimumTriggerSpeed), false);
                }
            }
        }

        public double EndSpeed
        {
            get { return endSpeed; }
            set
            {
                if (endSpeed != value)
                {
                    endSpeed = value;
                    OnPropertyChanged(nameof(EndSpeed), false);
                }
            }
        }

        public ChannelInfo BrakePressureChannel1
        {
            get
            {
                return brakePressureChannel1;
            }

            set
            {
                if (brakePressureChannel1 != value)
                {
                    brakePressureChannel1 = value;
                    OnPropertyChanged(nameof(this.BrakePressureChannel1), false);
                }
            }
        }

        public ChannelInfo BrakePressureChannel2
        {
            get
            {
                return brakePressureChannel2;
            }

            set
            {
                if (brakePressureChannel2 != value)
                {
                    brakePressureChannel2 = value;
                    OnPropertyChanged(nameof(this.BrakePressureChannel2), false);
                }
            }
        }

        public ChannelInfo PedalStrokeChannel
        {
            get
            {
                return pedalStrokeChannel;
            }

            set
            {
                if (pedalStrokeChannel != value)
                {
                    pedalStrokeChannel = value;
                    OnPropertyChanged(nameof(this.PedalStrokeChannel), false);
                }
            }
        }

        public double TimeBetweenRuns
        {
            get
            {
                return minimumTimeBetweenRuns;
            }

            set
            {
                if (minimumTimeBetweenRuns != value)
                {
                    minimumTimeBetweenRuns = value;
                    OnPropertyChanged(nameof(this.TimeBetweenRuns), false);
                }
            }
        }

        public bool TimeSinceLastCompletedOrStartedRun
        {
            get
            {
                return timeSinceLastCompletedOrStartedRun;
            }

            set
            {
                if (timeSinceLastCompletedOrStartedRun != value)
                {
                    timeSinceLastCompletedOrStartedRun = value;
                    OnPropertyChanged(nameof(this.TimeSinceLastCompletedOrStartedRun), false);
                }
            }
        }

        /// <summary>
        /// There is no setter, so the collection is only created in Initialise and is edited in
        /// place. Until Initialise runs, this returns null.
        /// </summary>
        public ObservableCollection<PassCondition> TemperatureChannels
        {
            get
            {
                return temperatureChannels;
            }
        }

        public double DistanceBetweenRuns
        {
            get
            {
                return minimumDistanceBetweenRuns;
            }

            set
            {
                if (minimumDistanceBetweenRuns != value)
                {
                    minimumDistanceBetweenRuns = value;
                    OnPropertyChanged(nameof(this.DistanceBetweenRuns), false);
                }
            }
        }

        public bool MaxBetweenTestRuns
        {
            get
            {
                return maxBetweenTestRuns;
            }

            set
            {
                if (maxBetweenTestRuns != value)
                {
                    maxBetweenTestRuns = value;
                    OnPropertyChanged(nameof(this.MaxBetweenTestRuns), false);
                }
            }
        }

        protected override void Initialise()
        {
            base.Initialise();

            // The list is created only when none exists, so an existing collection keeps its
            // entries. Base initialisation runs first.
            if (temperatureChannels == null)
            {
                temperatureChannels =
                 new ObservableCollection<PassCondition>();
                OnPropertyChanged(nameof(Initialise), false);
            }
        }

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // No heading is produced until a non-empty start channel is chosen; until then
                // callers get null.
                if (this.startOn != null && !this.startOn.IsEmpty)
                {
                    string part1 = this.startOn.CaptionWithoutUnits;
                    DataSource.ParameterUnitType unitType = this.startOn.Channel.GetUnitTypeForChannel();
                    // A fixed unit string is set only when the channel has no unit type. A typed
                    // channel is formatted by its unit type, while an untyped channel, for example
                    // one in daN, shows its own Units text.
                    string fixedUnit = unitType == DataSource.ParameterUnitType.None ? this.startOn.Units : null;

                    // The heading has three elements: the channel caption without units, the raw
                    // base-unit threshold from the field (not the converted property) with the
                    // channel's unit type, and the end speed tagged as a speed.
                    return new HeadingTitle(Properties.Resources.HeaderText,
                        new List<HeadingTitle.TitleElemment>
                        {
                                new HeadingTitle.TitleElemment { Text = part1 },
                                new HeadingTitle.TitleElemment
                                {
                                    UnitType = unitType,
                                    Value = this.startOnMinVal,
                                    FixedUnit = fixedUnit
                                },
                                new HeadingTitle.TitleElemment
                                {
                                    UnitType = DataSource.ParameterUnitType.Speed,
                                    Value = this.endSpeed
                                }
                        });
                }

                return null;
            }
        }

        protected override string ValidateOnConfigurationChange()
        {
            // Returns the mandatory-channel message when StartOn is null or empty, and
            // string.Empty otherwise. This is the same check that decides whether
            // HeadingWithParameters builds a heading.
            return StartOn == null || StartOn.IsEmpty
                ? Resources.StartOnChannelMandatory : string.Empty;
        }
    }
}
