/*
 * Holds the user-editable, data-contract-serialised settings for an ABNT NBR coast-down test: the
 * trigger channel and value, accuracy and speed-quality thresholds, averaging methods, minimum
 * overlapping sets, maximum deceleration, smoothing level, break-down interval and speed ranges.
 * Each setter compares with the stored value and raises OnPropertyChanged only on a real change.
 * Setting RequiresTrigger replaces TriggerChannel, which resets the trigger value and also
 * notifies the dependent TriggerChannelValRequired. Initialise supplies a default speed range and
 * averaging methods when they are missing, and watches the speed-range list so an appended range
 * can continue from the previous one.
 */
using Melmevo.DataSource;
using Melmevo.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using MelmevoChannel = Melmevo.DataSource.MelmevoChannel;
using VBoxChannel = Melmevo.DataSource.VBoxChannel;
using Properties = Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest.Properties;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    [DataContract]
    public class CoastDownABNT_NBRSettings : SettingsBase
    {
        public CoastDownABNT_NBRSettings()
        {
            // Constructor defaults: at least 3 overlapping sets and a maximum deceleration of 0.2.
            minimumSets = 3;
            maximumDeceleration = 0.2;
        }

        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        #region Trigger Channel

        [DataMember]
        private ChannelInfo triggerChannel;
        public ChannelInfo TriggerChannel
        {
            get { return triggerChannel; }
            set
            {
                // The comparison is by reference, so assigning a new ChannelInfo instance for the
                // same channel still counts as a change and clears the trigger value.
                if (!ReferenceEquals(triggerChannel, value))
                {
                    triggerChannel = value;
                    OnPropertyChanged(nameof(TriggerChannel));
                    OnPropertyChanged(nameof(TriggerChannelValRequired));
                    // The stored value is in the base unit of the previous channel, so it is
                    // zeroed on any channel change. Writing the field directly skips the unit
                    // conversion the property setter would do against the new channel.
                    triggerChannelVal = 0;
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        [DataMember]
        private bool requiresTrigger;
        /// <summary>
        /// Gets or sets if trigger is Required
        /// </summary>
        public bool RequiresTrigger
        {
            get { return requiresTrigger; }
            set
            {
                if (requiresTrigger != value)
                {
                    requiresTrigger = value;
                    OnPropertyChanged(nameof(RequiresTrigger));
                    // Turning the trigger off removes the channel. Turning it on selects
                    // calculated race distance, for which TriggerChannelValRequired is false, so
                    // no value has to be entered until another channel is chosen.
                    if (!requiresTrigger)
                    {
                        TriggerChannel = null;
                    }
                    else
                    {
                        TriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.CalculatedRaceDistance));
                    }
                }
            }
        }

        /// <summary>
        /// Returns True if the trigger value is required
        /// </summary>
        public bool TriggerChannelValRequired
        {
            get
            {
                // False both when there is no trigger channel and when the channel is calculated
                // race distance.
                return TriggerChannel != null && (TriggerChannel.StandardChannel != VBoxChannel.CalculatedRaceDistance);
            }
        }

        [DataMember]
        internal double triggerChannelVal;

        public double TriggerChannelVal
        {
            // The field holds the value in base units, and the getter converts it to the user's
            // unit for the current TriggerChannel.
            get { return ConvertToUserUnit(triggerChannelVal, TriggerChannel, 1); }
            set
            {
                // The user value is compared with the stored value in user units.
                if (TriggerChannelVal != value)
                {
                    // The value is converted back to base units before it is stored, so the stored
                    // value does not depend on the display units.
                    triggerChannelVal = ConvertToBaseUnit(value, TriggerChannel, 1);
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        #endregion

        /// <summary>
        /// Defaults to 3 when no other value has been assigned.
        /// </summary>
        [DataMember]
        private double statisticalAccuracy = 3;

        public double StatisticalAccuracy
        {
            get { return statisticalAccuracy; }
            set
            {
                if (statisticalAccuracy != value)
                {
                    statisticalAccuracy = value;
                    OnPropertyChanged(nameof(StatisticalAccuracy));
                }
            }
        }

        [DataMember]
        private bool speedQualityCheck;

        public bool SpeedQualityCheck
        {
            get { return speedQualityCheck; }
            set
            {
                if (speedQualityCheck != value)
                {
                    speedQualityCheck = value;
                    OnPropertyChanged(nameof(SpeedQualityCheck));
                }

            }
        }

        /// <summary>
        /// The speed-quality threshold and time range (next field) have defaults of 0.1 and 0.05.
        /// </summary>
        [DataMember]
        private double speedQualitySpeedThreshold = 0.1;

        public double SpeedQualitySpeedThreshold
        {
            get { return speedQualitySpeedThreshold; }
            set
            {
                if (speedQualitySpeedThreshold != value)
                {
                    speedQualitySpeedThreshold = value;
                    OnPropertyChanged(nameof(SpeedQualitySpeedThreshold));
                }
            }
        }

        [DataMember]
        private double speedQualityTimeRange = 0.05;

        public double SpeedQualityTimeRange
        {
            get { return speedQualityTimeRange; }
            set
            {
                if (speedQualityTimeRange != value)
                {
                    speedQualityTimeRange = value;
                    OnPropertyChanged(nameof(SpeedQualityTimeRange));
                }
            }
        }

        /// <summary>
        /// The method is stored as a name string. Initialise fills in the Arithmetic enum name when
        /// this is null or empty.
        /// </summary>
        [DataMember]
        private string meanCalculationMethod;

        /// <summary>
        /// Gets or sets the mean calculation method.
        /// </summary>
        public string MeanCalculationMethod
        {
            get { return meanCalculationMethod; }
            set
            {
                if (meanCalculationMethod != value)
                {
                    meanCalculationMethod = value;
                    OnPropertyChanged(nameof(MeanCalculationMethod));
                }
            }
        }

        [DataMember]
        private string finalAvgMethod;
        /// <summary>
        /// Gets or sets the final average calculation method.
        /// </summary>
        public string FinalAvgMethod
        {
            get { return finalAvgMethod; }
            set
            {
                if (finalAvgMethod != value)
                {
                    finalAvgMethod = value;
                    OnPropertyChanged(nameof(FinalAvgMethod));
                }
            }
        }
        
        [DataMember]
        private int minimumSets;

        /// <summary>
        /// Gets or sets the minimum number of sets that must overlap.
        /// </summary>
        public int MinimumSets
        {
            get { return minimumSets; }
            set
            {
                if (minimumSets != value)
                {
                    minimumSets = value;
                    OnPropertyChanged(nameof(MinimumSets));
                }
            }
        }

        [DataMember]
        private double maximumDeceleration;

        /// <summary>
        /// Gets or sets the maximum deceleration m/s2.
        /// </summary>
        public double MaximumDeceleration
        {
            get { return maximumDeceleration; }
            set
            {
                if (maximumDeceleration != value)
                {
                    maximumDeceleration = value;
                    OnPropertyChanged(nameof(MaximumDeceleration));
                }
            }
        }

        /// <summary>
        /// The property has no setter, so the list is edited in place and watched through its
        /// CollectionChanged event.
        /// </summary>
        [DataMember]
        private ObservableCollection<SpeedRange> speedRanges;
        /// <summary>
        /// Gets the speed ranges.
        /// </summary>
        public ObservableCollection<SpeedRange> SpeedRanges
        {
            get { return speedRanges; }
        }

        /// <summary>
        /// The deceleration channel smoothing level defaults to 4.
        /// </summary>
        [DataMember]
        private int decelChannelSmoothLevel = 4;

        public int DecelChannelSmoothLevel
        {
            get { return decelChannelSmoothLevel; }
            set
            {
                if (decelChannelSmoothLevel != value)
                {
                    decelChannelSmoothLevel = value;
                    OnPropertyChanged(nameof(DecelChannelSmoothLevel));
                }
            }
        }

        /// <summary>
        /// The value is kept in the user's speed unit. BreakDownIntervalInBaseUnit converts it
        /// using the current FormatOptions speed units.
        /// </summary>
        [DataMember]
        private double breakeDownInterval = 10;

        public double BreakeDownInterval
        {
            get { return breakeDownInterval; }
            set
            {
                if (breakeDownInterval != value)
                {
                    // The value is rounded for the user's speed unit settings before it is stored.
                    // The change check compares the unrounded input, so a value that rounds to the
                    // current one still raises a notification.
                    breakeDownInterval = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(value, ParameterUnitType.Speed);
                    OnPropertyChanged(nameof(BreakeDownInterval));
                }
            }
        }

        /// <summary>
        /// Returns Break down interval in Base Unit
        /// </summary>
        public double BreakDownIntervalInBaseUnit => SpeedConstants.ConvertToDefaultSpeedUnit(breakeDownInterval, FormatOptions.Instance.Speed.Units);

        /// <summary>
        /// Heading with parameters
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // The heading uses the highest start speed and the lowest end speed across all
                // ranges. For example, ranges 100→30 and 120→40 give 120 and 30. Max and Min throw
                // on an empty sequence, so at least one range is expected here.
                double startSpeed = SpeedRanges.Max(d => d.StartSpeed);
                double endSpeed = SpeedRanges.Min(d => d.EndSpeed);
                return new HeadingTitle(Properties.Resources.HeaderText, new List<HeadingTitle.TitleElemment>
                {
                    new HeadingTitle.TitleElemment{ Value = startSpeed , UnitType = ParameterUnitType.Speed },
                    new HeadingTitle.TitleElemment{ Value = endSpeed , UnitType = ParameterUnitType.Speed }
                });
            }

        }

        /// <summary>
        /// Initialise
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            // The default 100→30 range is created only when no list exists. An existing list is
            // kept as it is, even if it is empty.
            if (speedRanges == null)
            {
                speedRanges = new ObservableCollection<SpeedRange>();
                speedRanges.Add(new SpeedRange { StartSpeed = 100, EndSpeed = 30 });
            }

            // The handler is attached only after the list is guaranteed to exist.
            SpeedRanges.CollectionChanged += SpeedRanges_CollectionChanged;
            // Empty or missing averaging method names default to the Arithmetic enum name.
            if (string.IsNullOrEmpty(meanCalculationMethod))
            {
                meanCalculationMethod = eMeanCalculationMethod.Arithmetic.ToString();
            }
            if (string.IsNullOrEmpty(finalAvgMethod))
            {
                finalAvgMethod = eMeanCalculationMethod.Arithmetic.ToString();
            }
        }

        private void SpeedRanges_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // This acts only on an Add at an index above 0 whose first new item has a start speed
            // of 0. That start is copied from the preceding range's end. For example, adding
            // {Start 0, End 10} after {100, 30} makes it {30, 10}. Only the first added item is
            // checked.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewStartingIndex > 0 && ((SpeedRange)e.NewItems[0]).StartSpeed == 0)
            {
                ((SpeedRange)e.NewItems[0]).StartSpeed = SpeedRanges[e.NewStartingIndex -1].EndSpeed;
            }
        }
    }
}
