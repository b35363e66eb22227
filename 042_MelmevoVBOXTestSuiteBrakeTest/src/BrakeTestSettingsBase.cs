namespace Melmevo.VBOXTestSuite.BrakeTest
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.BrakeTest.Properties;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    /// <summary>
    /// Brake test specific settings
    /// </summary>
    [DataContract]
    public abstract class BrakeTestSettingsBase : SettingsBase
    {
        #region Fields
        /// <summary>
        /// Wheel speed or engine speed channel
        /// </summary>
        [DataMember]
        private ObservableCollection<ChannelAndDescription> wheelChannels;
        /// <summary>
        /// Temperature channels, each with its own pass condition; names must be unique, as with
        /// the wheel channels.
        /// </summary>
        [DataMember]
        private ObservableCollection<PassCondition> temperatureChannels;

        /// <summary>
        /// End speed at which test stops
        /// </summary>
        [DataMember]
        protected double endSpeed;

        /// <summary>
        /// True means the MFDD range is given as speeds; false means it is given as percentages.
        /// </summary>
        [DataMember]
        private bool mfddSpeedType;

        /// <summary>
        /// Start percentage for mean fully developed brake calculation
        /// </summary>
        [DataMember]
        private double mfddStartPercentage = 80;

        /// <summary>
        /// End percentage for mean fully developed brake calculation
        /// </summary>
        [DataMember]
        private double mfddEndPercentage = 10;

        /// <summary>
        /// Time between Test Runs
        /// </summary>
        [DataMember]
        private double minimumTimeBetweenRuns;

        /// <summary>
        /// Flag to check inclusion of time since last completed or started run
        /// </summary>
        [DataMember]
        private bool timeSinceLastCompletedOrStartedRun;

        /// <summary>
        /// Distance between Test Runs
        /// </summary>
        [DataMember]
        private double minimumDistanceBetweenRuns;

        /// <summary>
        /// To specify Max of limit Between Test Runs
        /// </summary>
        [DataMember]
        private bool maxBetweenTestRuns;

        /// <summary>
        /// Set by CheckMFDD when the current MFDD range cannot be used.
        /// </summary>
        private bool mfddInValid;

        /// <summary>
        /// Warning message shown in GUI(s).
        /// </summary>
        private string mfddWarningMessage;

        /// <summary>
        /// Flag to indicate if a warning condition is being experenced
        /// </summary>
        private bool mfddWarning;
        #endregion

        /// <summary>
        /// Gets the wheel channels
        /// </summary>
        public ObservableCollection<ChannelAndDescription> WheelChannels
        {
            get { return this.wheelChannels; }
        }

        public ObservableCollection<PassCondition> TemperatureChannels
        {
            get { return this.temperatureChannels; }
        }

        /// <summary>
        /// Gets or sets the end speed at which test stops
        /// </summary>
        /// <value>The end speed in kilometres per hour.</value>
        public double EndSpeed
        {
            get { return this.endSpeed; }
            set
            {
                if (this.endSpeed != value)
                {
                    this.endSpeed = value;
                    this.OnPropertyChanged("EndSpeed");

                    // A new end speed can move the MFDD range into or out of validity, so the
                    // range is checked again after each change.
                    this.CheckMFDD();
                }
            }
        }

        /// <summary>
        /// Gets or sets the MFDD Speed Type. True mph; false %.
        /// </summary>
        public bool MfddSpeedType
        {
            get
            {
                return this.mfddSpeedType;
            }

            set
            {
                if (this.mfddSpeedType != value)
                {
                    this.mfddSpeedType = value;
                    this.OnPropertyChanged("MfddSpeedType");
                    // Switching between percentage and speed mode resets both range fields to 80
                    // and 10, because a value kept in one mode means nothing in the other. The
                    // three notifications that follow let bound views reread the range and its
                    // maximum.
                    this.mfddStartPercentage = 80;
                    this.mfddEndPercentage = 10;
                    this.OnPropertyChanged("MfddStartPercentage");
                    this.OnPropertyChanged("MfddEndPercentage");
                    this.OnPropertyChanged("MaxMfddStart");
                    this.CheckMFDD();
                }
            }
        }

        /// <summary>
        /// Gets or sets the MFDD Start Percentage
        /// </summary>
        /// <value>The MFDD Start Percentage</value>
        public double MfddStartPercentage
        {
            get
            {
                if (this.mfddSpeedType)
                {
                    // In speed mode the stored value is a base-unit speed, returned in the user's
                    // unit; in percentage mode it is returned unchanged.
                    return CommonFunctions.Instance.ConvertToUserUnit(this.mfddStartPercentage, ParameterUnitType.Speed);
                }
                else
                {
                    return this.mfddStartPercentage;
                }
            }

            set
            {
                if (this.mfddSpeedType)
                {
                    // In speed mode the field holds the base unit, so the user-unit input is
                    // converted before it is compared. Comparing the raw input would raise a
                    // change whenever user and base units differ.
                    double baseValue = CommonFunctions.Instance.ConvertToBaseUnit(value, ParameterUnitType.Speed);
                    if (this.mfddStartPercentage != baseValue)
                    {
                        this.mfddStartPercentage = baseValue;
                        this.OnPropertyChanged("MfddStartPercentage");
                        this.CheckMFDD();
                    }
                }
                else                
                {
                    if (this.mfddStartPercentage != value)
                    {
                        this.mfddStartPercentage = value;
                        this.OnPropertyChanged("MfddStartPercentage");
                        this.CheckMFDD();
                    }
                }
            }
        }

        /// <summary>
        /// Raw stored value, in base-unit speed or in percent depending on MfddSpeedType, for
        /// calculations that must not see the display conversion.
        /// </summary>
        internal double MfddStartWithoutUnitConversion
        {
            get { return this.mfddStartPercentage; }
        }

        /// <summary>
        /// Upper bound for the MFDD start value. In speed mode it is the trigger or start speed of
        /// the concrete settings type, converted to user units; otherwise, including any other
        /// subclass, it is 100 percent.
        /// </summary>
        public double MaxMfddStart
        {
            get
            {
                if (this.mfddSpeedType)
                {
                    if (this is Trigger.TriggerBrakeTestSettings)
                    {
                        return CommonFunctions.Instance.ConvertToUserUnit(((Trigger.TriggerBrakeTestSettings)this).MinimumTriggerSpeed, ParameterUnitType.Speed);
                    }
                    else if (this is SpeedRange.SpeedRangeBrakeTestSettings)
                    {
                        return CommonFunctions.Instance.ConvertToUserUnit(((SpeedRange.SpeedRangeBrakeTestSettings)this).StartSpeed, ParameterUnitType.Speed);
                    }
                }

                return 100;
            }
        }

        /// <summary>
        /// Gets or sets the MFDD End Percentage
        /// </summary>
        /// <value>The MFDD End Percentage</value>
        public double MfddEndPercentage
        {
            get
            {
                if (this.mfddSpeedType)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.mfddEndPercentage, ParameterUnitType.Speed);
                }
                else
                {
                    return this.mfddEndPercentage;
                }
            }

            set
            {
                if (this.mfddSpeedType)
                {
                    // Same rule as the start value: convert to base units first, then compare
                    // against the stored base value.
                    double baseValue = CommonFunctions.Instance.ConvertToBaseUnit(value, ParameterUnitType.Speed);
                    if (this.mfddEndPercentage != baseValue)
                    {
                        this.mfddEndPercentage = baseValue;
                        this.OnPropertyChanged("MfddEndPercentage");
                        this.CheckMFDD();
                    }
                }
                else
                {
                    if (this.mfddEndPercentage != value)
                    {
                        this.mfddEndPercentage = value;
                        this.OnPropertyChanged("MfddEndPercentage");
                        this.CheckMFDD();
                    }
                }

            }
        }

        /// <summary>
        /// Raw stored end value, not converted to user units.
        /// </summary>
        internal double MfddEndWithoutUnitConversion
        {
            get { return this.mfddEndPercentage; }
        }

        /// <summary>
        /// Gets or sets the time between runs in seconds
        /// </summary>
        /// <value>The time between runs same unit as timer.</value>
        public double TimeBetweenRuns
        {
            get
            {
                return this.minimumTimeBetweenRuns;
            }

            set
            {
                if (this.minimumTimeBetweenRuns != value)
                {
                    this.minimumTimeBetweenRuns = value;
                    this.OnPropertyChanged("TimeBetweenRuns");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use TimeSinceLastCompletedOrStartedRun as a parameter.
        /// </summary>
        /// <value>The true or false of TimeSinceLastCompletedOrStartedRun.</value>
        public bool TimeSinceLastCompletedOrStartedRun
        {
            get
            {
                return this.timeSinceLastCompletedOrStartedRun;
            }

            set
            {
                if (this.timeSinceLastCompletedOrStartedRun != value)
                {
                    this.timeSinceLastCompletedOrStartedRun = value;
                    this.OnPropertyChanged("TimeSinceLastCompletedOrStartedRun");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance between runs in meters.
        /// </summary>
        /// <value>The distance between runs same unit as timer.</value>
        public double DistanceBetweenRuns
        {
            get
            {
                return this.minimumDistanceBetweenRuns;
            }

            set
            {
                if (this.minimumDistanceBetweenRuns != value)
                {
                    this.minimumDistanceBetweenRuns = value;
                    this.OnPropertyChanged("DistanceBetweenRuns");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use MaxBetweenTestRuns as a parameter.
        /// </summary>
        /// <value>The true or false of MaxBetweenTestRuns.</value>
        public bool MaxBetweenTestRuns
        {
            get
            {
                return this.maxBetweenTestRuns;
            }

            set
            {
                if (this.maxBetweenTestRuns != value)
                {
                    this.maxBetweenTestRuns = value;
                    this.OnPropertyChanged("MaxBetweenTestRuns");
                }
            }
        }

        /// <summary>
        /// Brake tests always carry the centre-line deviation channel inside the test region, which
        /// LineResultBase reads per line.
        /// </summary>
        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        /// <summary>
        /// Validate the wheel speed channels to try to ensure unique
        /// </summary>
        /// <returns>Error text or empty string if success</returns>
        protected override string ValidateOnConfigurationChange()
        {
            // Counts non-empty channels and distinct names separately; any gap between the two
            // means a name was used twice. Null or empty channels are skipped, so unused slots
            // never count as duplicates.
            List<string> wheelArray = new List<string>();
            int count = 0;
            foreach(var wheelSetting in this.WheelChannels)
            {
                if (wheelSetting.Channel != null && !wheelSetting.Channel.IsEmpty)
                {
                    count++;
                    if (!wheelArray.Contains(wheelSetting.Channel.ChannelName))
                    {
                        wheelArray.Add(wheelSetting.Channel.ChannelName);
                    }
                }
            }

            if (wheelArray.Count != count)
            {
                // Wheel duplicates are reported first, and temperature channels are not checked
                // until the wheel channels are unique.
                return Properties.Resources.DuplicateWheelSpeedChannel;
            }

            List<string> temperatureArray = new List<string>();
            count = 0;
            foreach (var tempSetting in this.temperatureChannels)
            {
                if (tempSetting.Channel != null && !tempSetting.Channel.IsEmpty)
                {
                    count++;
                    if (!temperatureArray.Contains(tempSetting.Channel.ChannelName))
                    {
                        temperatureArray.Add(tempSetting.Channel.ChannelName);
                    }
                }
            }

            if (temperatureArray.Count != count)
            {
                return Properties.Resources.DuplicateTempChannel;
            }

            // Base validation runs only when both channel lists are free of duplicates.
            return base.ValidateOnConfigurationChange();
        }

        /// <summary>
        /// Invoke OnPropertyChanged for configurable items
        /// </summary>
        protected override void OnConfigurationChanged()
        {
            base.OnConfigurationChanged();
            // Removes every unset slot, whether null or empty, one at a time. Each pass searches
            // the list again, so no collection is changed while it is being enumerated.
            ChannelAndDescription wheelSpeedChannel = this.WheelChannels.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
            while (wheelSpeedChannel != null)
            {
                this.WheelChannels.Remove(wheelSpeedChannel);
                wheelSpeedChannel = this.WheelChannels.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
            }

            PassCondition temperatureChannel = this.TemperatureChannels.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
            while (temperatureChannel != null)
            {
                this.TemperatureChannels.Remove(temperatureChannel);
                temperatureChannel = this.TemperatureChannels.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
            }
        }

        /// <summary>
        /// Called when deserialization has completed - rechecks the MFDD settings.
        /// </summary>
        /// <param name="context">The context of the deserialization</param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // The range is checked again after loading, so the invalid and warning flags, which
            // are not serialized, are rebuilt from the stored values.
            this.CheckMFDD();
        }

        /// <summary>
        /// Initialise brake test settings
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            // The collections can be null after deserialization because constructors do not run
            // then, so they are created here if missing.
            if (this.wheelChannels == null)
            {
                this.wheelChannels = new ObservableCollection<ChannelAndDescription>();
                this.OnPropertyChanged("Initialise");
            }

            if (this.temperatureChannels == null)
            {
                this.temperatureChannels = new ObservableCollection<PassCondition>();
                this.OnPropertyChanged("Initialise");
            }
        }

        /// <summary>
        /// Implemented per test type to set MfddInvalid, MfddWarning and MfddWarningMessage from
        /// the current range and speeds.
        /// </summary>
        protected abstract void CheckMFDD();

        /// <summary>
        /// Not serialized; it is derived state that CheckMFDD sets again after load and after every
        /// relevant change.
        /// </summary>
        public bool MfddInvalid
        {
            get
            {
                return this.mfddInValid;
            }

            set
            {
                if (value != this.mfddInValid)
                {
                    this.mfddInValid = value;
                    this.RaisePropertyChanged("MfddInvalid");
                }
            }
        }

        /// <summary>
        /// Gets or sets the warning message shown in GUI(s).
        /// </summary>
        /// <value>The warning message.</value>
        public string MfddWarningMessage
        {
            get { return this.mfddWarningMessage; }
            set
            {
                if (value != this.mfddWarningMessage)
                {
                    this.mfddWarningMessage = value;
                    this.RaisePropertyChanged("MfddWarningMessage");
                }
            }
        }

        /// <summary>
        /// Flag to indicate if a warning condition is being experenced
        /// </summary>
        public bool MfddWarning
        {
            get
            {
                return this.mfddWarning;
            }
            set
            {
                if (value != this.mfddWarning)
                {
                    this.mfddWarning = value;
                    this.RaisePropertyChanged("MfddWarning");
                }
            }
        }
    }
}
