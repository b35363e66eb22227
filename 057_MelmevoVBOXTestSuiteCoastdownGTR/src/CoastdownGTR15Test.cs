/*
 * Defines the per-session record and the persisted settings for a coastdown test. The session
 * class holds descriptive text and nullable measurements behind setters that raise
 * PropertyChanged, plus two lists of run-name/value pairs. The settings class is stored through
 * its DataContract members. Initialise supplies a missing speed-range collection and empty
 * averaging-method names, then hooks collection and item events, so that every add, remove or
 * speed edit reruns the overlap check behind HasOverlappingSpeedRanges. The trigger threshold is
 * stored in base units and is converted through the current trigger channel on each read and
 * write.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.Maths.FiniteDifference;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    /// <summary>
    /// Most setters raise PropertyChanged only when the new value differs from the stored one, so
    /// assigning the same value again is silent.
    /// </summary>
    public class CoastdownGTR15SessionData : SessionDataBase
    {
        private string testTrack;
        private string testFacility;
        private string comments;
        private string vehicleModel;
        private string driverName;
        private double? vehicleMassAtStart;
        private double? vehicleMassAtEnd;
        private double? cmmin;
        private double? atmosphericPressure;
        private double? temperature;
        private string weather;
        private double? windSpeed;
        private string frontTyreIDNumber;
        private string frontTyreSize;
        private string frontTyreManufacturer;
        private string frontTyreName;
        private double? frontTyrePressure;
        private string backTyreIDNumber;
        private string backTyreSize;
        private string backTyreManufacturer;
        private string backTyreName;
        private double? backTyrePressure;

        /// <summary>
        /// Both lists are created empty with the instance and have no setter, so every caller adds
        /// to the same list. Each entry pairs a run name with a value, and nothing here stops the
        /// same run name from appearing twice.
        /// </summary>
        internal List<(string RunName, double Result)> AverageLowSpeedForceInN { get; } = new List<(string RunName, double Result)>();
        internal List<(string RunName, double Result)> AverageHighSpeedForceInN { get; } = new List<(string RunName, double Result)>();

        //settings
        [SessionData(false)]
        public string TestTrack
        {
            get { return testTrack; }
            set
            {
                // Strings compare by value, so assigning an equal string from elsewhere raises
                // nothing. Null and empty are different values, so switching between them does
                // raise a change.
                if (testTrack != value)
                {
                    testTrack = value;
                    OnPropertyChanged(nameof(TestTrack));
                }
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get { return testFacility; }
            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged(nameof(TestFacility));
                }
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get { return comments; }
            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }

        [SessionData(false)]
        public string VehicleModel
        {
            get { return vehicleModel; }
            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged(nameof(VehicleModel));
                }
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get { return driverName; }
            set
            {
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged(nameof(DriverName));
                }
            }
        }

        //auto calculated from channel
        [SessionData(true)]
        public double? VehicleMassAtStart
        {
            get { return vehicleMassAtStart; }
            set
            {
                // Nullable comparison treats null against null as equal and null against a number
                // as different. NaN never equals itself, so assigning NaN always raises a change.
                if (vehicleMassAtStart != value)
                {
                    vehicleMassAtStart = value;
                    OnPropertyChanged(nameof(VehicleMassAtStart));
                }
            }
        }

        //auto calculated from channel
        [SessionData(true)]
        public double? VehicleMassAtEnd
        {
            get { return vehicleMassAtEnd; }
            set
            {
                if (vehicleMassAtEnd != value)
                {
                    vehicleMassAtEnd = value;
                    OnPropertyChanged(nameof(VehicleMassAtEnd));
                }
            }
        }
        
        //auto calculated from channel
        [SessionData(true)]
        public double? CMmin
        {
            get { return cmmin; }
            set
            {
                if (cmmin != value)
                {
                    cmmin = value;
                    OnPropertyChanged(nameof(CMmin));
                }
            }
        }

        //user input
        [SessionData(false)]
        public double? AtmosphericPressure
        {
            get { return atmosphericPressure; }
            set
            {
                // This setter has no equality test, so every assignment raises PropertyChanged,
                // even when the value is unchanged.
                atmosphericPressure = value;
                OnPropertyChanged(nameof(AtmosphericPressure));
            }
        }

        [SessionData(false)]
        public double? Temperature
        {
            get { return temperature; }
            set
            {
                // Like AtmosphericPressure, this notifies on every assignment, whatever the old
                // value was.
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get { return weather; }
            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged(nameof(Weather));
                }
            }
        }

        [SessionData(false)]
        public double? WindSpeed
        {
            get { return windSpeed; }
            set
            {
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreIDNumber
        {
            get { return frontTyreIDNumber; }
            set
            {
                if (frontTyreIDNumber != value)
                {
                    frontTyreIDNumber = value;
                    OnPropertyChanged(nameof(FrontTyreIDNumber));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreSize
        {
            get { return frontTyreSize; }
            set
            {
                if (frontTyreSize != value)
                {
                    frontTyreSize = value;
                    OnPropertyChanged(nameof(FrontTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreManufacturer
        {
            get { return frontTyreManufacturer; }
            set
            {
                if (frontTyreManufacturer != value)
                {
                    frontTyreManufacturer = value;
                    OnPropertyChanged(nameof(FrontTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreName
        {
            get { return frontTyreName; }
            set
            {
                if (frontTyreName != value)
                {
                    frontTyreName = value;
                    OnPropertyChanged(nameof(FrontTyreName));
                }
            }
        }

        [SessionData(false)]
        public double? FrontTyrePressure
        {
            get { return frontTyrePressure; }
            set
            {
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged(nameof(FrontTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreIDNumber
        {
            get { return backTyreIDNumber; }
            set
            {
                if (backTyreIDNumber != value)
                {
                    backTyreIDNumber = value;
                    OnPropertyChanged(nameof(BackTyreIDNumber));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreSize
        {
            get { return backTyreSize; }
            set
            {
                if (backTyreSize != value)
                {
                    backTyreSize = value;
                    OnPropertyChanged(nameof(BackTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreManufacturer
        {
            get { return backTyreManufacturer; }
            set
            {
                if (backTyreManufacturer != value)
                {
                    backTyreManufacturer = value;
                    OnPropertyChanged(nameof(BackTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreName
        {
            get { return backTyreName; }
            set
            {
                if (backTyreName != value)
                {
                    backTyreName = value;
                    OnPropertyChanged(nameof(BackTyreName));
                }
            }
        }

        [SessionData(false)]
        public double? BackTyrePressure
        {
            get { return backTyrePressure; }
            set
            {
                if (backTyrePressure != value)
                {
                    backTyrePressure = value;
                    OnPropertyChanged(nameof(BackTyrePressure));
                }
            }
        }

        /// <summary>
        /// Fixed at four, whatever the session holds.
        /// </summary>
        protected override int? NumberOfTabs => 4;
    }

    /// <summary>
    /// The data-contract serializer writes only the fields marked DataMember, so
    /// TriggerChannelGroupId and hasOverlappingSpeedRanges are not stored.
    /// </summary>
    [DataContract]
    public class CoastdownGTR15Settings : SettingsBase
    {
        #region Fields

        [DataMember] private ChannelInfo triggerChannel;
        [DataMember] private bool requiresTrigger;
        [DataMember] internal double triggerChannelVal;
        
        /// <summary>
        /// Field initialisers and the constructor do not run when the data-contract serializer
        /// creates an instance. These defaults therefore apply only to objects built with new. A
        /// deserialized object keeps its stored values, or the type default for any member missing
        /// from the stream.
        /// </summary>
        [DataMember] private double statisticalAccuracy = 3;
        [DataMember] private ObservableCollection<SpeedRange> speedRanges;

        [DataMember] private bool speedQualityCheck;
        [DataMember] private double speedQualitySpeedThreshold = 0.1;
        [DataMember] private double speedQualityTimeRange = 0.05;

        [DataMember] private string meanCalculationMethod;
        [DataMember] private string finalAvgMethod;

        [DataMember] private int minimumSets;
        [DataMember] private double maximumDeceleration;

        [DataMember] private int decelChannelSmoothLevel = 4;

        [DataMember] private double breakeDownInterval = 10;

        //Non DataMember variables.
        private bool hasOverlappingSpeedRanges;
        #endregion
        /// <summary>
        /// Sets the defaults for minimumSets and maximumDeceleration. Like the field initialisers,
        /// this is skipped on data-contract deserialization.
        /// </summary>
        public CoastdownGTR15Settings()
        {
            minimumSets = 3;
            maximumDeceleration = 0.2;
        }

        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        #region Properties

        public ChannelInfo TriggerChannel
        {
            get { return triggerChannel; }
            set
            {
                if (triggerChannel != value)
                {
                    triggerChannel = value;
                    OnPropertyChanged(nameof(TriggerChannel));
                    // TriggerChannelValRequired is computed from the channel alone, so it is
                    // announced here. The trigger value is then zeroed because it is held in base
                    // units and read back through the channel's conversion. A number kept from the
                    // old channel would otherwise be read through the new channel's conversion.
                    OnPropertyChanged(nameof(TriggerChannelValRequired));
                    //Reset the value.
                    triggerChannelVal = 0;
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no DataMember, so the serializer does not store it.
        /// </summary>
        internal byte TriggerChannelGroupId { get; set; }

        public bool RequiresTrigger
        {
            get { return requiresTrigger; }
            set
            {
                if (requiresTrigger != value)
                {
                    requiresTrigger = value;
                    OnPropertyChanged(nameof(RequiresTrigger));
                    // Assigns through the TriggerChannel property and not the field, so its
                    // notifications and the reset of the trigger value also run. Turning the
                    // trigger on installs a new external-signal channel with an empty name.
                    // Turning it off clears the channel, which makes TriggerChannelValRequired
                    // false.
                    if (requiresTrigger)
                    {
                        TriggerChannel = new ChannelInfo(
                            new MelmevoChannel(string.Empty, 0, VBoxChannel.ExternalSignal), null);
                    }
                    else
                    {
                        TriggerChannel = null;
                    }
                }
            }
        }

        /// <summary>
        /// False when no channel is set, or when the channel's standard channel is the external
        /// signal. Only some other channel type reports the value as required.
        /// </summary>
        public bool TriggerChannelValRequired =>
            triggerChannel != null && triggerChannel.StandardChannel != VBoxChannel.ExternalSignal;

        public double TriggerChannelVal
        {
            // The field holds base units, and each read converts it through the current
            // TriggerChannel. The number shown therefore follows that channel's unit settings at
            // the time of the read.
            get { return ConvertToUserUnit(triggerChannelVal, TriggerChannel, 1); }
            set
            {
                // The user value is compared with the stored value in user units.
                if (TriggerChannelVal != value)
                {
                    // Converted back to base units before storing, so the field never holds a
                    // user-unit number.
                    triggerChannelVal = ConvertToBaseUnit(value, TriggerChannel, 1);
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        /// <summary>
        /// Exposes the collection itself, with no setter. On a newly constructed instance it is
        /// null until Initialise creates it.
        /// </summary>
        public ObservableCollection<SpeedRange> SpeedRanges => speedRanges;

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
        /// Builds a new dictionary on every read, mapping each eMeanCalculationMethod name to its
        /// localised text. MeanCalculationMethod and FinalAvgMethod hold the key side of this map.
        /// </summary>
        [NoSnapShot]
        public Dictionary<string, string> AvailableMeanCalculationMethods =>
            Enum.GetValues(typeof(eMeanCalculationMethod)).Cast<eMeanCalculationMethod>()
                .ToDictionary(d => d.ToString(), c => c.LocalisedString());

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

        public double BreakeDownInterval
        {
            get { return breakeDownInterval; }
            set
            {
                if (breakeDownInterval != value)
                {
                    // The incoming value is compared before rounding, so a value that rounds to
                    // the stored one still raises PropertyChanged. Only the number rounded by the
                    // speed unit settings is stored.
                    breakeDownInterval = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(value, ParameterUnitType.Speed);
                    OnPropertyChanged(nameof(BreakeDownInterval));
                }
            }
        }

        /// <summary>
        /// Reads the stored interval as a number in the speed unit that FormatOptions holds at the
        /// time of the call, and converts it. Changing that unit setting therefore changes this
        /// result without touching the field.
        /// </summary>
        public double BreakDownIntervalInBaseUnit
        {
            get { return breakeDownInterval.ConvertToDefaultSpeedUnit(FormatOptions.Instance.Speed.Units); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The heading shows the highest StartSpeed and the lowest EndSpeed across all ranges. For
        /// example, ranges starting at 120 and 80 and ending at 90 and 50 give 120 and 50.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                var maxStart = speedRanges.Max(d => d.StartSpeed);
                var minEnd = speedRanges.Min(d => d.EndSpeed);

                return new HeadingTitle(Properties.Resources.HeaderText,
                    new List<HeadingTitle.TitleElemment>()
                        {
                            new HeadingTitle.TitleElemment { Value = maxStart, UnitType = ParameterUnitType.Speed },
                            new HeadingTitle.TitleElemment { Value = minEnd, UnitType = ParameterUnitType.Speed},
                        });
            }
        }

        /// <summary>
        /// Runs the base initialisation first. Hooks are attached before the overlap check, so the
        /// flag is right at once and later edits also update it.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            // A null collection is replaced by one that holds a single default range. An existing
            // collection, even an empty one, is kept as it is.
            if (speedRanges == null)
            {
                speedRanges = new ObservableCollection<SpeedRange>();
                speedRanges.Add(new SpeedRange());
            }

            // Hooks the collection for adds and removes, and each existing range for speed edits.
            // Ranges added later are hooked in SpeedRanges_CollectionChanged.
            SpeedRanges.CollectionChanged += SpeedRanges_CollectionChanged;
            speedRanges.ToList().ForEach(c => c.PropertyChanged += SpdRng_PropertyChanged);

            CheckForOverlapSpeedRanges();

            // Both averaging names fall back to the Arithmetic enum name, which matches a key of
            // AvailableMeanCalculationMethods.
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
            // New ranges are hooked and removed ranges are unhooked, so a range taken out of the
            // collection no longer reruns the overlap check.
            if (e.NewItems != null)
            {
                foreach (var speedRange in e.NewItems.Cast<SpeedRange>())
                {
                    speedRange.PropertyChanged += SpdRng_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var speedRange in e.OldItems.Cast<SpeedRange>())
                {
                    speedRange.PropertyChanged -= SpdRng_PropertyChanged;
                }
            }
            // Applies only to an Add at an index above 0, and only to the first new item when its
            // StartSpeed is 0; that range takes the previous range's EndSpeed. Example: after a
            // range ending at 80, adding a range with StartSpeed 0 at index 1 sets its StartSpeed
            // to 80. The item is already hooked, so this assignment can itself rerun the overlap
            // check.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewStartingIndex > 0 && ((SpeedRange)e.NewItems[0]).StartSpeed == 0)
            {
                ((SpeedRange)e.NewItems[0]).StartSpeed = SpeedRanges[e.NewStartingIndex - 1].EndSpeed;
            }
            // Runs after every collection change, including removals, because removing a range
            // changes which ranges are neighbours.
            CheckForOverlapSpeedRanges();
        }

        /// <summary>
        /// Reacts only to StartSpeed and EndSpeed. Other property changes on a range leave the
        /// overlap flag alone.
        /// </summary>
        private void SpdRng_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SpeedRange.StartSpeed) || e.PropertyName == nameof(SpeedRange.EndSpeed))
            {
                CheckForOverlapSpeedRanges();
            }
        }

        /// <summary>
        /// Not serialized. Its value comes from CheckForOverlapSpeedRanges after Initialise and
        /// after each range edit.
        /// </summary>
        public bool HasOverlappingSpeedRanges
        {
            get { return hasOverlappingSpeedRanges; }
            set
            {
                // The notification is raised only when the flag actually flips.
                if (hasOverlappingSpeedRanges != value)
                {
                    hasOverlappingSpeedRanges = value;
                    this.RaisePropertyChanged(nameof(HasOverlappingSpeedRanges));
                }
            }
        }

        private void CheckForOverlapSpeedRanges()
        {
            if (SpeedRanges != null)
            {
                // The flag is true when any range has a following range whose StartSpeed lies
                // above its own EndSpeed.
                HasOverlappingSpeedRanges = speedRanges.Any(c => HasOverlapRegionAfterSpeedRangeIndex(c));
            }
            else
            {
                HasOverlappingSpeedRanges = false;
            }
        }

        /// <summary>
        /// Compares a range with its successor and returns true when the next StartSpeed is greater
        /// than this EndSpeed. Example: a range ending at 80 followed by one starting at 90 gives
        /// true, and followed by one starting at 80 or 70 gives false.
        /// </summary>
        internal bool HasOverlapRegionAfterSpeedRangeIndex(SpeedRange rng)
        {
            var index = speedRanges.IndexOf(rng);
            // The last range has no successor and gives false. IndexOf finds the first matching
            // position, so a range that is not in the collection gets index -1 and is compared
            // with the first range.
            return index + 1 < SpeedRanges.Count && SpeedRanges[index + 1].StartSpeed > rng.EndSpeed;
        }
        #endregion
    }
}
