using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.CoastdownUSTest.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase.Report;
using PluginBaseResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// A C# implementation of the VbSettings class
    /// </summary>
    [DataContract]
    public class CoastDownSettings : SettingsBase
    {
        [DataMember]
        private ChannelInfo triggerChannel;
        [DataMember]
        private bool requiresTrigger;
        [DataMember]
        internal double triggerChannelVal;
        [DataMember]
        private int minimumSets;
        [DataMember]
        private ObservableCollection<CoastdownCondition> coastDownConditions;
        [DataMember]
        private bool constrainedAnalysis;
        [DataMember]
        private double reportSpeedInterval = 10;
        [DataMember]
        private ChannelInfo relativeWindSpeedChannel;
        [DataMember]
        private double speedQualitySpeedThreshold = 0.1;
        [DataMember]
        private double speedQualityTimeRange = 0.05;
        [DataMember]
        private ChannelInfo temperatureChannel;
        [DataMember]
        private bool legacyMode;
        [DataMember]
        private bool speedQualityCheck;
        [DataMember]
        private bool skipWindSpeedCallibraion;
        [DataMember]
        private bool skipWindDirectionCallibraion;
        [DataMember]
        private ChannelInfo relativeWindDirectionChannel;

        /// <summary>
        /// Gets or sets the trigger channel selected by the user
        /// </summary>
        public ChannelInfo TriggerChannel
        {
            get => triggerChannel;
            set
            {
                if (triggerChannel != value)
                {
                    triggerChannel = value;
                    OnPropertyChanged(nameof(TriggerChannel));
                    OnPropertyChanged(nameof(TriggerChannelValRequired));
                    // A new trigger channel makes the old trigger value meaningless, so the stored
                    // value is reset to zero and the UI is told to refresh both the value and
                    // whether it is still required.
                    triggerChannelVal = 0;
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the trigger channel is required for analysis
        /// </summary>
        public bool RequiresTrigger
        {
            get => requiresTrigger;
            set
            {
                if (requiresTrigger != value)
                {
                    requiresTrigger = value;
                    OnPropertyChanged(nameof(RequiresTrigger));

                    if (!requiresTrigger)
                    {
                        // Turning the trigger off clears the channel, which through the
                        // TriggerChannel setter also resets the trigger value to zero.
                        TriggerChannel = null;
                    }
                    else
                    {
                        // Turning the trigger on selects a placeholder RS232 position channel, and
                        // TriggerChannelValRequired is false for that channel, so no trigger value
                        // is asked for until a real channel is picked.
                        TriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0.0, VBoxChannel.RS232Position));
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether teh trigger channel value is required.
        /// This is NOT stored
        /// </summary>
        public bool TriggerChannelValRequired
        {
            get => triggerChannel != null && triggerChannel.StandardChannel != VBoxChannel.RS232Position;
        }

        /// <summary>
        /// Gets or sets test speed value to be used for the test.
        /// </summary>
        public double TriggerChannelVal
        {
            // The field is stored in base units; the getter converts to the user's unit for
            // display.
            get => ConvertToUserUnit(triggerChannelVal, TriggerChannel, (int)ConversionFactorUsages.TestSpeedValue);
            set
            {
                // The user value is compared with the stored value in user units.
                if (TriggerChannelVal != value)
                {
                    triggerChannelVal = ConvertToBaseUnit(value, TriggerChannel, (int)ConversionFactorUsages.TestSpeedValue);
                    OnPropertyChanged(nameof(TriggerChannelVal));
                }
            }
        }

        /// <summary>
        /// Gets or sets the required speed value for the report
        /// </summary>
        public double ReportSpeedInterval
        {
            get => reportSpeedInterval;
            set
            {
                reportSpeedInterval = value;
                OnPropertyChanged(nameof(ReportSpeedInterval));
            }
        }

        /// <summary>
        /// Gets or sets minimum Sets
        /// </summary>
        public int MinimumSets
        {
            get => minimumSets;
            set { if (minimumSets != value) { minimumSets = value; OnPropertyChanged(nameof(MinimumSets)); } }
        }

        /// <summary>
        /// Gets the list of coastdown conditions
        /// </summary>
        public ObservableCollection<CoastdownCondition> CoastDownConditions => coastDownConditions;

        /// <summary>
        /// Gets or sets whether Constrained analysis is checked or not.
        /// </summary>
        public bool ConstrainedAnalysis
        {
            get => constrainedAnalysis;
            set { if (constrainedAnalysis != value) { constrainedAnalysis = value; OnPropertyChanged(nameof(ConstrainedAnalysis)); } }
        }

        /// <summary>
        /// Gets or sets the selected relative wind speed channel
        /// </summary>
        public ChannelInfo RelativeWindSpeedChannel
        {
            get => relativeWindSpeedChannel;
            set
            {
                // Null is ignored, so once a wind speed channel is set it can be replaced but
                // never cleared through this property.
                if (relativeWindSpeedChannel != value && value != null)
                {
                    relativeWindSpeedChannel = value;
                    OnPropertyChanged(nameof(RelativeWindSpeedChannel));
                }
            }
        }


        /// <summary>
        /// Gets or sets the selected temperature channel
        /// </summary>
        public ChannelInfo TemperatureChannel
        {
            get => temperatureChannel;
            set
            {
                if (temperatureChannel != value)
                {
                    temperatureChannel = value;
                    OnPropertyChanged(nameof(TemperatureChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether it is in legacy mode.
        /// </summary>
        public bool LegacyMode
        {
            get => legacyMode;
            set
            {
                if (legacyMode != value)
                {
                    legacyMode = value;
                    OnPropertyChanged(nameof(LegacyMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to perform speed quality check
        /// </summary>
        public bool SpeedQualityCheck
        {
            get => speedQualityCheck;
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
        /// Gets or sets the reference speed threshold which is used in Speed Change/T option of speed quality check.
        /// </summary>
        public double SpeedQualitySpeedThreshold
        {
            get => speedQualitySpeedThreshold;
            set
            {
                if (speedQualitySpeedThreshold != value)
                {
                    speedQualitySpeedThreshold = value;
                    OnPropertyChanged(nameof(SpeedQualitySpeedThreshold));
                }
            }
        }

        /// <summary>
        /// Gets or sets the sampling interval which is used in Speed Change/T option of speed quality check.
        /// </summary>
        public double SpeedQualityTimeRange
        {
            get => speedQualityTimeRange;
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
        /// Gets or sets whether the user needs to skip wind speed callibration
        /// </summary>
        public bool SkipWindSpeedCallibraion
        {
            get => skipWindSpeedCallibraion;
            set
            {
                if (skipWindSpeedCallibraion != value)
                {
                    skipWindSpeedCallibraion = value;
                    OnPropertyChanged(nameof(SkipWindSpeedCallibraion));
                    if (!skipWindSpeedCallibraion)
                    {
                        // Turning speed calibration back on also turns direction skipping off,
                        // since direction may only be skipped while speed is skipped.
                        SkipWindDirectionCallibraion = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets  or sets whether the user needs to skip wind direction callibration
        /// </summary>
        public bool SkipWindDirectionCallibraion
        {
            get => skipWindDirectionCallibraion;
            set
            {
                if (skipWindDirectionCallibraion != value)
                {
                    skipWindDirectionCallibraion = value;
                    OnPropertyChanged(nameof(SkipWindDirectionCallibraion));
                    if (skipWindDirectionCallibraion)
                    {
                        // Skipping direction calibration forces speed calibration to be skipped
                        // too. The two setters call each other, but the change guards stop the
                        // recursion after one round.
                        SkipWindSpeedCallibraion = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected relative wind direction channel
        /// </summary>
        public ChannelInfo RelativeWindDirectionChannel
        {
            get => relativeWindDirectionChannel;
            set
            {
                // As with the wind speed channel, null is ignored, so this channel cannot be
                // cleared once it is set.
                if (relativeWindDirectionChannel != value && value != null)
                {
                    relativeWindDirectionChannel = value;
                    OnPropertyChanged(nameof(RelativeWindDirectionChannel));
                }
            }
        }

        /// <summary>
        /// Gets whether Centre Line distance needs to be included in test region information
        /// </summary>
        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        /// <summary>
        /// Initalise the settings list
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            // A deserialised object may have no list, so one is created before the handler is
            // attached. The handler is attached before the default condition is added, so the
            // default also passes through the add logic.
            if (coastDownConditions == null)
            {
                coastDownConditions = new ObservableCollection<CoastdownCondition>();
            }

            coastDownConditions.CollectionChanged += coastDownConditions_CollectionChanged;

            if (coastDownConditions.Count == 0)
            {
                // At least one condition always exists afterwards, and the header and
                // configuration checks rely on it when they index the first and last items.
                coastDownConditions.Add(new CoastdownCondition());
            }

            // Zero means unset, so it defaults to 5 sets.
            if (minimumSets == 0)
            {
                minimumSets = 5;
            }
        }

        /// <summary>
        /// Gets report header
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // The heading spans from the first band's start speed to the last band's end
                // speed, for example 120 down to 20 when there are two bands of 120 to 70 and 70
                // to 20.
                double startSpeed = coastDownConditions[0].StartSpeed;
                double endSpeed = coastDownConditions[(coastDownConditions.Count) - 1].EndSpeed;
                return new HeadingTitle(Resources.HeaderText, new List<HeadingTitle.TitleElemment>
                {
                    new HeadingTitle.TitleElemment{ Value = startSpeed,UnitType=ParameterUnitType.Speed},
                    new HeadingTitle.TitleElemment{ Value = endSpeed,UnitType=ParameterUnitType.Speed}
                });
            }
        }

        /// <summary>
        /// Validate data using available channel from file
        /// </summary>
        /// <param name="availableChannelsFromData">List of available channels from file</param>
        /// <returns>Returns validation message</returns>
        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // A wind channel left empty is not checked against the file; only a named channel that
            // is missing from the common channels is reported.
            if (RelativeWindSpeedChannel != null && !RelativeWindSpeedChannel.IsEmpty && !AvailableCommonChannels.Any(c => c.ChannelName == RelativeWindSpeedChannel.ChannelName))
            {
                return string.Format(PluginBaseResources.ChannelMissing_ValidationMessage, RelativeWindSpeedChannel.ChannelName);
            }

            if (RelativeWindDirectionChannel != null && !RelativeWindDirectionChannel.IsEmpty && !AvailableCommonChannels.Any(c => c.ChannelName == RelativeWindDirectionChannel.ChannelName))
            {
                return string.Format(PluginBaseResources.ChannelMissing_ValidationMessage, RelativeWindDirectionChannel.ChannelName);
            }

            return base.ValidateData(availableChannelsFromData);
        }

        /// <summary>
        /// Validate to ensure user doesnt provide incorrect data
        /// </summary>
        /// <returns>String containing error message</returns>
        protected override string ValidateOnConfigurationChange()
        {
            // The coastdown runs from high speed to low, so the first start speed must be strictly
            // above the last end speed; equal values also fail.
            double startSpeed = coastDownConditions[0].StartSpeed;
            double endSpeed = coastDownConditions[(coastDownConditions.Count) - 1].EndSpeed;
            if (startSpeed <= endSpeed)
            {
                return Resources.StartSpeedValidation;
            }

            if (relativeWindSpeedChannel == null || relativeWindSpeedChannel.IsEmpty)
            {
                return Resources.WindSpeedChannelMandatory;
            }
            if (RelativeWindDirectionChannel == null || relativeWindDirectionChannel.IsEmpty)
            {
                return Resources.WindDirectionChannelMandatory;
            }
            // Wind speed and wind direction must come from different channels.
            if (RelativeWindSpeedChannel.Equals(relativeWindDirectionChannel))
            {
                return Resources.WindDirectionSpeedValidation;
            }
            // An empty string rather than null means the configuration is valid.
            return string.Empty;
        }

        /// <summary>
        /// Occurs when deserialized
        /// </summary>
        /// <param name="context"> the context</param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // A stored interval of zero means the value was never saved, so it falls back to 5.
            // This differs from the field default of 10 that applies to new settings.
            if (ReportSpeedInterval == 0)
            {
                ReportSpeedInterval = 5;
            }
        }
        void coastDownConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                int index = e.NewStartingIndex;
                // A band added after the first one with no start speed begins where the previous
                // band ends, so bands follow on, for example 70 to 20 after 120 to 70. Only the
                // first new item is adjusted.
                if (index > 0 && ((CoastdownCondition)e.NewItems[0]).StartSpeed == 0)
                {
                    ((CoastdownCondition)e.NewItems[0]).StartSpeed = CoastDownConditions[index - 1].EndSpeed;
                }
            }
        }
    }
}
