/*
 * Holds the configuration of a WLTP coastdown test as a data contract and checks it before a run.
 * Each property setter stores a field and raises change notifications for that property and for
 * any computed property that reads the same fields. Initialise must run before the speed-range
 * members are used: it creates the condition and calibration-speed lists, seeds one entry in each,
 * and wires the handlers that keep HasOverlappingSpeedRanges current.
 * ValidateOnConfigurationChange and ValidateData return a message for the first failed rule, and
 * OnDeserialized puts zero-valued settings back to working values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// Only the fields marked DataMember are stored; the public properties are not serialized, so
    /// any value derived from them, such as the overlap flag, must be recomputed after loading.
    /// </summary>
    [DataContract]
    public class CoastDownWLTPSettings : SettingsBase
    {
        /// <summary>
        /// In variable-speed mode, at least this many calibration speeds must have a positive
        /// target.
        /// </summary>
        private const int MinimumNumberOfCalibrationSpeeds = 2;
        /// <summary>
        /// In variable-speed mode, every pair of calibration target speeds must differ by at least
        /// this many km/h.
        /// </summary>
        private const double CalibrationSpeedGapKmh = 10;

        #region Declarations
        [DataMember]
        private ChannelInfo triggerChannel;
        [DataMember]
        private bool requiresTrigger;
        [DataMember]
        private bool eastWestOrientation;
        [DataMember]
        internal double triggerChannelVal;
        [DataMember]
        private bool useTriggerForWindSpeedCalibration;
        [DataMember]
        private bool constantSpeedCalibration;
        /// <summary>
        /// This is the lower limit for the constant-speed calibration run count. It is also the
        /// field's default value, the floor used by validation, and the value restored in
        /// OnDeserialized.
        /// </summary>
        private const int MinimumConstantSpeedCalibrationRuns = 2;
        [DataMember]
        private int constantSpeedCalibrationRuns = MinimumConstantSpeedCalibrationRuns;
        [DataMember]
        private double manualKrValue;
        [DataMember]
        private double windSpeedCalibrationDurationInSeconds = 5;
        [DataMember]
        private double reportSpeedInterval = 10;
        [DataMember]
        private bool applyGravitationalDrag;
        [DataMember]
        private double northOrEastWayPitch;
        [DataMember]
        private double southOrWestWayPitch;
        [DataMember]
        private int minimumSets;
        [DataMember]
        private ObservableCollection<CoastdownWLTPCondition> coastDownConditions;
        [DataMember]
        private ObservableCollection<CoastDownWLTPCalibrationSpeed> calibrationSpeeds;
        [DataMember]
        private bool constrainedAnalysis;
        [DataMember]
        private ChannelInfo relativeWindSpeedChannel;
        [DataMember]
        private ChannelInfo temperatureChannel;
        [DataMember]
        private bool speedQualityCheck;
        [DataMember]
        private double speedQualitySpeedThreshold= 0.1;
        [DataMember]
        private double speedQualityTimeRange = 0.05;
        [DataMember]
        private bool skipWindSpeedCallibraion;
        [DataMember]
        private bool skipWindDirectionCallibraion;
        [DataMember]
        private ChannelInfo relativeWindDirectionChannel;
        /// <summary>
        /// This flag is not serialized. CheckForOverlapSpeedRanges rebuilds it from the condition
        /// list whenever the list or a range's speeds change.
        /// </summary>
        private bool hasOverlappingSpeedRanges;

        #endregion


        #region Properties

        public ChannelInfo TriggerChannel
        {
            get { return triggerChannel; }
            set
            {
                // Changing the channel resets the stored threshold to 0, because a value set for
                // the old channel may be in a different unit or scale.
                if (triggerChannel != value)
                {
                    triggerChannel = value;
                    OnPropertyChanged("TriggerChannel");
                    // TriggerChannelValRequired depends on the channel's StandardChannel, so the
                    // UI must re-read it whenever the channel changes.
                    OnPropertyChanged("TriggerChannelValRequired");
                    triggerChannelVal = 0;
                    OnPropertyChanged("TriggerChannelVal");
                }
            }
        }

        public bool RequiresTrigger
        {
            get { return requiresTrigger; }
            set
            {
                if (requiresTrigger != value)
                {
                    requiresTrigger = value;
                    OnPropertyChanged("RequiresTrigger");
                    if (requiresTrigger)
                    {
                        // Turning the trigger on assigns a placeholder channel whose standard
                        // channel is Satellites. TriggerChannelValRequired is false for that
                        // channel, so no threshold is asked for until another channel is picked.
                        TriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), null);
                    }
                    else TriggerChannel = null;
                }
            }
        }

        public bool EastWestOrientation
        {
            get { return eastWestOrientation; }
            set
            {
                if (eastWestOrientation != value)
                {
                    eastWestOrientation = value;
                    OnPropertyChanged("EastWestOrientation");
                    OnPropertyChanged("Direction1Caption");
                    OnPropertyChanged("Direction2Caption");
                }
            }
        }

        public string Direction1Caption
        {
            get {
                // The east and west captions come from the shared PluginBase resources, while the
                // north and south captions come from this plugin's own Resources.
                return eastWestOrientation ? Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.EastDirectionGradient :
                    Resources.NorthDirectionGradient;
            }
        }

        public string Direction2Caption
        {
            get
            {
                return eastWestOrientation ? Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.WestDirectionGradient :
                    Resources.SouthDirectionGradient;
            }
        }

        public bool TriggerChannelValRequired
        {
            // A threshold value is needed only when a trigger channel is set and it is not the
            // Satellites channel.
            get { return triggerChannel != null && triggerChannel.StandardChannel != VBoxChannel.Satellites; }
        }

        public double TriggerChannelVal
        {
            get { return ConvertToUserUnit(triggerChannelVal, TriggerChannel, 1); }
            set
            {
                // The user value is compared with the stored value in user units.
                if (TriggerChannelVal != value)
                {
                    // The value entered in the user's display unit is converted back to the base
                    // unit, so the serialized triggerChannelVal stays in base units whatever unit
                    // is shown.
                    triggerChannelVal = ConvertToBaseUnit(value, TriggerChannel, 1);
                    OnPropertyChanged("TriggerChannelVal");
                }
            }
        }

        public bool UseTriggerForWindSpeedCalibration
        {
            get { return useTriggerForWindSpeedCalibration; }
            set
            {
                if (useTriggerForWindSpeedCalibration != value)
                {
                    useTriggerForWindSpeedCalibration = value;
                    OnPropertyChanged("UseTriggerForWindSpeedCalibration");
                }
            }
        }

        public bool ConstantSpeedCalibration
        {
            get { return constantSpeedCalibration; }
            set
            {
                if (constantSpeedCalibration != value)
                {
                    constantSpeedCalibration = value;
                    OnPropertyChanged("ConstantSpeedCalibration");
                    OnPropertyChanged("VariableSpeedCalibration");
                    OnPropertyChanged("CalibrationModeIndex");
                    OnPropertyChanged("ConstantSpeedCalibrationApplicable");
                }
            }
        }

        public bool VariableSpeedCalibration
        {
            get
            {
                // This reads false while wind speed calibration is skipped, even if constant-speed
                // mode is off. The two modes therefore both read false while skipping.
                return !constantSpeedCalibration && !skipWindSpeedCallibraion;
            }
            set
            {
                // The setter only flips constant-speed mode. Setting this to true while skipping
                // wind speed calibration still leaves the getter returning false.
                ConstantSpeedCalibration = !value;
            }
        }

        public int CalibrationModeIndex
        {
            get { return constantSpeedCalibration ? 1 : 0; }
            // Index 1 selects constant-speed mode and any other value selects variable-speed mode;
            // for example, 2 gives variable.
            set { ConstantSpeedCalibration = value == 1; }
        }

        public bool ConstantSpeedCalibrationApplicable
        {
            // When wind speed calibration is skipped, constant-speed settings do not apply even if
            // the mode is selected.
            get { return constantSpeedCalibration && !skipWindSpeedCallibraion; }
        }

        public int ConstantSpeedCalibrationRuns
        {
            get { return constantSpeedCalibrationRuns; }
            set
            {
                if (constantSpeedCalibrationRuns != value)
                {
                    // No range check is made here. ValidateOnConfigurationChange reports a count
                    // below the minimum, and OnDeserialized raises a loaded value to the minimum.
                    constantSpeedCalibrationRuns = value;
                    OnPropertyChanged("ConstantSpeedCalibrationRuns");
                }
            }
        }

        public double ManualKrValue
        {
            get { return manualKrValue; }
            set
            {
                if (manualKrValue != value)
                {
                    manualKrValue = value;
                    OnPropertyChanged("ManualKrValue");
                }
            }
        }

        public double WindSpeedCalibrationDurationInSeconds
        {
            get { return windSpeedCalibrationDurationInSeconds; }
            set
            {
                if (windSpeedCalibrationDurationInSeconds != value)
                {
                    windSpeedCalibrationDurationInSeconds = value;
                    OnPropertyChanged("WindSpeedCalibrationDurationInSeconds");
                }
            }
        }

        public bool ApplyGravitationalDrag
        {
            get { return applyGravitationalDrag; }
            set
            {
                if (applyGravitationalDrag != value)
                {
                    applyGravitationalDrag = value;
                    OnPropertyChanged("ApplyGravitationalDrag");
                    OnPropertyChanged("GravitationalDragApplicable");
                }
            }
        }

        public bool GravitationalDragApplicable { get { return applyGravitationalDrag; } }


        public double NorthOrEastWayPitch
        {
            get { return northOrEastWayPitch; }
            set
            {
                if (northOrEastWayPitch != value)
                {
                    northOrEastWayPitch = value;
                    OnPropertyChanged("NorthOrEastWayPitch");
                }
            }
        }

        public double SouthOrWestWayPitch
        {
            get { return southOrWestWayPitch; }
            set
            {
                if (southOrWestWayPitch != value)
                {
                    southOrWestWayPitch = value;
                    OnPropertyChanged("SouthOrWestWayPitch");
                }
            }
        }

        public double ReportSpeedInterval
        {
            get { return reportSpeedInterval; }
            set
            {
                // Unlike the other setters, this one raises the notification even when the value
                // is unchanged.
                reportSpeedInterval = value;
                OnPropertyChanged("ReportSpeedInterval");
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
                    OnPropertyChanged("MinimumSets");
                }
            }
        }

        public ObservableCollection<CoastdownWLTPCondition> CoastDownConditions
        {
            get { return coastDownConditions; }
        }

        public ObservableCollection<CoastDownWLTPCalibrationSpeed> CalibrationSpeeds
        {
            get { return calibrationSpeeds; }
        }

        public double SingleCalibrationSpeed
        {
            // This reads the first calibration speed's target, or 0 when the list is null or
            // empty.
            get { return calibrationSpeeds?.FirstOrDefault()?.TargetSpeed ?? 0; }
            set
            {
                // Only the first entry is changed. If the list is empty the value is dropped, but
                // the notification is still raised. Initialise seeds one entry, so after it has
                // run the list is not empty.
                if (calibrationSpeeds != null && calibrationSpeeds.Count > 0)
                {
                    calibrationSpeeds[0].TargetSpeed = value;
                }
                OnPropertyChanged("SingleCalibrationSpeed");
            }
        }
        /// <summary>
        /// Indicates whether to Constrain the Coastdown Analysis.
        /// </summary>
        public bool ConstrainedAnalysis
        {
            get
            {
                return constrainedAnalysis;
            }
            set
            {
                if (constrainedAnalysis != value)
                {
                    constrainedAnalysis = value;
                    OnPropertyChanged("ConstrainedAnalysis");
                }
            }
        }

        /// <summary>
        /// Channel information for the relative wind speed.
        /// </summary>
        public ChannelInfo RelativeWindSpeedChannel
        {
            get
            {
                return relativeWindSpeedChannel;
            }
            set
            {
                // A null value is ignored, so this channel cannot be cleared through the property.
                // The field can still be null before it is first set, which is why the validators
                // test for null.
                if (relativeWindSpeedChannel != value && value != null)
                {
                    relativeWindSpeedChannel = value;
                    OnPropertyChanged("RelativeWindSpeedChannel");
                }
            }
        }

        /// <summary>
        /// Channel information for the temperature.
        /// </summary>
        public ChannelInfo TemperatureChannel
        {
            get
            {
                return temperatureChannel;
            }
            set
            {
                if (temperatureChannel != value)
                {
                    temperatureChannel = value;
                    OnPropertyChanged("TemperatureChannel");
                }
            }
        }

        /// <summary>
        /// Data sample speed check selected or not
        /// </summary>
        public bool SpeedQualityCheck
        {
            get { return speedQualityCheck; }
            set
            {
                if (speedQualityCheck != value)
                {
                    speedQualityCheck = value;
                    OnPropertyChanged("SpeedQualityCheck");
                }
            }
        }

        /// <summary>
        /// Data sample speed check
        /// </summary>
        public double SpeedQualitySpeedThreshold
        {
            get { return speedQualitySpeedThreshold; }
            set
            {
                if (speedQualitySpeedThreshold!= value)
                {
                    speedQualitySpeedThreshold = value;
                    OnPropertyChanged("SpeedQualitySpeedThreshold");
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
                    OnPropertyChanged("SpeedQualityTimeRange");
                }
            }
        }

        /// <summary>
        /// Indicates whether to Skip Wind Speed Calibraion.
        /// </summary>
        public bool SkipWindSpeedCallibraion
        {
            get
            {
                return skipWindSpeedCallibraion;
            }
            set
            {
                if (skipWindSpeedCallibraion != value)
                {
                    skipWindSpeedCallibraion = value;
                    OnPropertyChanged("SkipWindSpeedCallibraion");
                    OnPropertyChanged("VariableSpeedCalibration");
                    OnPropertyChanged("ConstantSpeedCalibrationApplicable");
                }
            }
        }

        /// <summary>
        /// Indicates whether to Skip Wind Direction Calibraion.
        /// </summary>
        public bool SkipWindDirectionCallibraion
        {
            get
            {
                return skipWindDirectionCallibraion;
            }
            set
            {
                if (skipWindDirectionCallibraion != value)
                {
                    skipWindDirectionCallibraion = value;
                    OnPropertyChanged("SkipWindDirectionCallibraion");
                }
            }
        }
        /// <summary>
        /// Channel information for the relative wind direction.
        /// </summary>
        public ChannelInfo RelativeWindDirectionChannel
        {
            get
            {
                return relativeWindDirectionChannel;
            }
            set
            {
                // Like RelativeWindSpeedChannel, a null value is ignored, so validation still has
                // to deal with a field that has never been set.
                if (relativeWindDirectionChannel != value && value != null)
                {
                    relativeWindDirectionChannel = value;
                    OnPropertyChanged("RelativeWindDirectionChannel");
                }
            }
        }

        protected override bool IncludeCentreLineDeviationChannelInTestRegion
            {
                get { return true; }
            }
        #endregion

        protected override void Initialise()
        {
            // The base class is initialised first. Then the lists are created if they were not
            // deserialized, because all later steps and both handlers depend on them.
            base.Initialise();
            if (coastDownConditions == null)
                coastDownConditions = new ObservableCollection<CoastdownWLTPCondition>();

            if (calibrationSpeeds == null)
                calibrationSpeeds = new ObservableCollection<CoastDownWLTPCalibrationSpeed>();

            // A single calibration entry is seeded so that SingleCalibrationSpeed always has an
            // element to read and write.
            if (calibrationSpeeds.Count == 0)
            {
                calibrationSpeeds.Add(new CoastDownWLTPCalibrationSpeed());
            }

            // Subscriptions are wired before the default condition is added below. Because of
            // this, the Add goes through coastDownConditions_CollectionChanged, and that handler
            // subscribes the new item too.
            coastDownConditions.CollectionChanged += coastDownConditions_CollectionChanged;
            // Conditions already loaded from stored data raise no Add event, so they are
            // subscribed here directly.
            coastDownConditions.ForEach(c => c.PropertyChanged += SpeedRange_PropertyChanged);
            CheckForOverlapSpeedRanges();

            // At least one condition is needed because HeadingWithParameters and
            // ValidateOnConfigurationChange index the first and last entries.
            if (coastDownConditions.Count == 0)
            {
                coastDownConditions.Add(new CoastdownWLTPCondition());
            }
            // A stored value of 0 is treated as unset and becomes 5 sets.
            if (minimumSets == 0)
            {
                minimumSets = 5;
            }
           
        }

        private void SpeedRange_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to StartSpeed or EndSpeed can change whether adjacent ranges overlap,
            // so other property changes are ignored.
            if (e.PropertyName == "StartSpeed" || e.PropertyName == "EndSpeed")
            {
                CheckForOverlapSpeedRanges();
            }
        }

        #region Implemented Abstract Members

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // The heading spans the whole test: the first range's start speed and the last
                // range's end speed. For example, ranges 130→80 and 80→20 give 130 and 20.
                var startSpeed = coastDownConditions[0].StartSpeed;
                var endSpeed = coastDownConditions[coastDownConditions.Count - 1].EndSpeed;
                return new HeadingTitle(Resources.HeaderText, new List<HeadingTitle.TitleElemment>{
                    new HeadingTitle.TitleElemment { Value=startSpeed, UnitType=ParameterUnitType.Speed},
                    new HeadingTitle.TitleElemment { Value=endSpeed, UnitType=ParameterUnitType.Speed}
                });
            }
        }

        /// <summary>
        /// Validates the Data. Returns an empty string if no error occured else details of the error.
        /// </summary>
        /// <param name="availableChannelsFromData">The available channels from data.</param>
        /// <returns></returns>
        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // Each non-empty wind channel is matched by ChannelName against
            // AvailableCommonChannels. The first one not found is reported by name before the base
            // checks run.
            if ((RelativeWindSpeedChannel != null) && (!RelativeWindSpeedChannel.IsEmpty) && (!AvailableCommonChannels.Any(c => c.ChannelName == RelativeWindSpeedChannel.ChannelName)))
            {
                return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.ChannelMissing_ValidationMessage, RelativeWindSpeedChannel.ChannelName);
            }
            if ((RelativeWindDirectionChannel != null) && (!RelativeWindDirectionChannel.IsEmpty) && (!AvailableCommonChannels.Any(c => c.ChannelName == RelativeWindDirectionChannel.ChannelName)))
            {
                return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.ChannelMissing_ValidationMessage, RelativeWindDirectionChannel.ChannelName);
            }
            return base.ValidateData(availableChannelsFromData);
        }

        protected override string ValidateOnConfigurationChange()
        {
            var startSpeed = coastDownConditions[0].StartSpeed;
            var endSpeed = coastDownConditions[coastDownConditions.Count - 1].EndSpeed;
            // Speeds must fall across the test. A start of 130 and an end of 20 passes, but equal
            // speeds or a rising range such as 20 to 130 are rejected.
            if (startSpeed <= endSpeed)
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.StartSpeedValidation;
            }
            // Both wind channels are mandatory. An empty ChannelInfo counts as missing, the same
            // as null.
            if (relativeWindSpeedChannel == null || relativeWindSpeedChannel.IsEmpty)
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.WindSpeedChannelMandatory;
            }
            if (RelativeWindDirectionChannel == null || relativeWindDirectionChannel.IsEmpty)
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.WindDirectionChannelMandatory;
            }
            // Speed and direction must come from different channels, as compared by
            // ChannelInfo.Equals.
            if (RelativeWindSpeedChannel.Equals(relativeWindDirectionChannel))
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.WindDirectionSpeedValidation;
            }

            // When wind speed calibration is skipped, the calibration checks below are bypassed
            // and validation ends successfully.
            if (!skipWindSpeedCallibraion)
            {
                if (constantSpeedCalibration)
                {
                    // Constant-speed mode needs one calibration speed with a positive target. If
                    // CalibrationSpeeds is null, the lifted comparison is false and this check
                    // passes.
                    if (CalibrationSpeeds?.Count(c => c.TargetSpeed > 0) < 1)
                    {
                        return Resources.ValidationMessage_CalibrationSpeedRequiredConstantSpeed;
                    }
                    // Constant-speed mode also needs at least MinimumConstantSpeedCalibrationRuns
                    // runs. With a value of 1, for example, the message reports that 2 are
                    // required.
                    if (constantSpeedCalibrationRuns < MinimumConstantSpeedCalibrationRuns)
                    {
                        return string.Format(Resources.ValidationMessage_MinimumCalibrationRuns, MinimumConstantSpeedCalibrationRuns);
                    }
                }
                else
                {
                    // Variable-speed mode needs at least two calibration speeds with a positive
                    // target. For example, targets 50, 0 and 0 count as one and fail.
                    if (CalibrationSpeeds?.Count(c => c.TargetSpeed > 0) < MinimumNumberOfCalibrationSpeeds)
                    {
                        return string.Format(Resources.ValidationMessage_CalibrationSpeedRequired, MinimumNumberOfCalibrationSpeeds);
                    }
                    // Each entry is paired with every later entry, and the absolute difference of
                    // their targets is computed. Entries with a target of 0 are included too.
                    // Targets 40, 55 and 60 fail because 60 − 55 = 5 is below 10; targets 40, 55
                    // and 70 pass.
                    bool hasGap = CalibrationSpeeds.SelectMany((x, i) => CalibrationSpeeds.Skip(i + 1), (a, b) => Math.Abs(a.TargetSpeed - b.TargetSpeed))
                        .Any(diff => diff < CalibrationSpeedGapKmh);
                    if (hasGap)
                    {
                        return string.Format(Resources.ValidationMessage_CalibrationSpeedGapInsufficient, CalibrationSpeedGapKmh);
                    }
                }
            }

            // An empty string means the configuration is valid.
            return string.Empty;
        }

        #endregion

        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // Deserializing a data contract does not run field initialisers, so a setting missing
            // from the stored data arrives as 0. The report interval is reset through the
            // property, so a notification is raised.
            if (ReportSpeedInterval == 0)
            {
                ReportSpeedInterval = 5;
            }

            // Ensure calibration values match code defaults after deserialization
            if (windSpeedCalibrationDurationInSeconds == 0)
            {
                // A zero duration is reset to 5 seconds, the same as the field's default value.
                windSpeedCalibrationDurationInSeconds = 5;
            }

            // An old or missing run count is raised to the minimum, so the configuration loads in
            // a state that passes the run-count validation.
            if (constantSpeedCalibrationRuns < MinimumConstantSpeedCalibrationRuns)
            {
                constantSpeedCalibrationRuns = MinimumConstantSpeedCalibrationRuns;
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the coastDownConditions control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void coastDownConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Added conditions are subscribed so that later edits to their speeds trigger an
            // overlap check.
            if (e.NewItems != null)
            {
                foreach (CoastdownWLTPCondition item in e.NewItems)
                {
                    item.PropertyChanged += SpeedRange_PropertyChanged;
                }
            }
            // Removed conditions are unsubscribed so that edits made after removal no longer
            // affect the flag.
            if (e.OldItems != null)
            {
                foreach (CoastdownWLTPCondition item in e.OldItems)
                {
                    item.PropertyChanged -= SpeedRange_PropertyChanged;
                }
            }
            // A condition added after the first with a start speed of 0 continues from the
            // previous range. For example, adding after 130→80 gives the new range a start of 80.
            // The new item was already subscribed above, so this assignment also triggers an
            // overlap check.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewStartingIndex > 0 && ((CoastdownWLTPCondition)e.NewItems[0]).StartSpeed == 0)
            {
                ((CoastdownWLTPCondition)e.NewItems[0]).StartSpeed = CoastDownConditions[e.NewStartingIndex - 1].EndSpeed;
            }
            // The check runs on every collection change, so removals and moves also update the
            // flag.
            CheckForOverlapSpeedRanges();
        }

        #region Implemented Abstract Members

        public bool HasOverlappingSpeedRanges
        {
            get { return hasOverlappingSpeedRanges; }
            set
            {
                if (hasOverlappingSpeedRanges != value)
                {
                    hasOverlappingSpeedRanges = value;
                    RaisePropertyChanged("HasOverlappingSpeedRanges");
                }
            }
        }

        private void CheckForOverlapSpeedRanges()
        {
            if (coastDownConditions != null)
            {
                // Each condition is tested against the one after it, and the flag is true if any
                // adjacent pair overlaps.
                HasOverlappingSpeedRanges = coastDownConditions.Any(c => HasOverlapRegionAfterSpeedRangeIndex(c));
            }
            else
            {
                HasOverlappingSpeedRanges = false;
            }
        }

        internal bool HasOverlapRegionAfterSpeedRangeIndex(CoastdownWLTPCondition rng)
        {
            var index = this.coastDownConditions.IndexOf(rng);
            // Speeds fall within each range, so a next range starting above this range's end
            // overlaps it. For example, 130→80 followed by 90→40 overlaps between 80 and 90. The
            // last range has no successor and returns false.
            return index + 1 < coastDownConditions.Count && coastDownConditions[index + 1].StartSpeed > rng.EndSpeed;
        }

        internal SpeedKilometresPerHour? GetOverlappingHighSpeed(CoastdownWLTPCondition rng)
        {
            var index = this.coastDownConditions.IndexOf(rng);
            // This returns the previous range's end speed when it is below this range's start. For
            // 90→40 after 130→80, the result is 80. The first range, or one not found in the list,
            // returns null.
            if (index > 0 && coastDownConditions[index - 1].EndSpeed < rng.StartSpeed)
            {
                return coastDownConditions[index - 1].EndSpeed;
            }
            return null;
        }

        internal SpeedKilometresPerHour? GetOverlappingLowSpeed(CoastdownWLTPCondition rng)
        {
            var index = this.coastDownConditions.IndexOf(rng);
            // This returns the next range's start speed when it is above this range's end. For
            // 130→80 followed by 90→40, the result is 90. The last range returns null.
            if (index < coastDownConditions.Count-1 && coastDownConditions[index + 1].StartSpeed > rng.EndSpeed)
            {
                return coastDownConditions[index + 1].StartSpeed;
            }
            return null;
        }

        #endregion
    }
}
