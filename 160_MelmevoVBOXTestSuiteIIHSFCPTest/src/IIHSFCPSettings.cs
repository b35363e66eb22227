/*
 * Stores the user-configurable settings for the FCP test, plus the fixed mode names, channel
 * names, condition keys and limits used with them. The DataMember fields (target type, test mode,
 * minimum time between runs, FCW channel, lateral deviation limit and two flags) are what the
 * DataContract serializer saves and restores. Each public setter updates its field and raises
 * OnPropertyChanged only on a real change. TargetTypes and TestModes build their dictionaries
 * lazily on first read. The heading switches between an AEB and an FCW title by TestMode, and two
 * validation overrides add FCP-specific checks before falling back to the base rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    [DataContract]
    public class IIHSFCPSettings : SettingsBase
    {
        /// <summary>
        /// Exact strings stored in testMode and compared in HeadingWithParameters and
        /// ValidateOnConfigurationChange; changing them changes which saved values match.
        /// </summary>
        internal const string TestModeAEB = "AEB";
        internal const string TestModeFCWOnly = "FCW Only";

        /// <summary>
        /// Keys of TargetTypes and the values held in targetType; display text comes from
        /// resources.
        /// </summary>
        internal const string TargetTypeCar = "Car";
        internal const string TargetTypeMotorcycle = "Motorcycle";
        internal const string TargetTypeTrailer = "Trailer";

        /// <summary>
        /// Channel names not read inside this class.
        /// </summary>
        internal const string FilteredLngAccelChannel = "IIHS_FilteredLngAccel";
        internal const string FilteredYawRateChannel = "IIHS_FilteredYawRate";
        internal const string TwinAntennaYawRateChannelName = "Yaw_Rate";

        internal const string LateralDeviationStaticChannelName = "LatRtg-st1";
        internal const string RangeStaticChannelName = "LngRtg-st1";
        internal const string TTCStaticChannelName = "T2Csv-st1";
        internal const string YawDifferenceStaticChannelName = "Yawdif-st1";

        /// <summary>
        /// Condition keys, not read inside this class.
        /// </summary>
        internal const string AesConditionKey = "IIHSAes";
        internal const string AesLatDevConditionKey = "IIHSAesLatDev";
        internal const string AebConditionKey = "IIHSAeb";

        /// <summary>
        /// Negative, so it denotes a deceleration of 0.5 m/s².
        /// </summary>
        internal const double AebAccelThresholdMps2 = -0.5;

        /// <summary>
        /// Also the initial value of lateralDeviationMax, so a new settings object starts with a
        /// limit of 0.2.
        /// </summary>
        internal const double LateralDeviationValidationLimit = 0.2;

        /// <summary>
        /// Not DataMember: they are never saved and are rebuilt on first access after loading.
        /// </summary>
        private Dictionary<string, string> targetTypes;
        private Dictionary<string, string> testModes;

        /// <summary>
        /// Field initializers give new objects their defaults; DataContractSerializer does not run
        /// them, so a restored object takes these values from the saved data instead.
        /// </summary>
        [DataMember] private string targetType = IIHSFCPSettings.TargetTypeCar;
        [DataMember] private string testMode = IIHSFCPSettings.TestModeAEB;
        [DataMember] double minTimeBetweenRuns = 180;
        [DataMember] private ChannelInfo fcwChannel;
        [DataMember] double lateralDeviationMax = IIHSFCPSettings.LateralDeviationValidationLimit;
        [DataMember] private bool enableLateralDeviationConfirmation;
        [DataMember] private bool useStartSpeedAsPreFCPSpeed;

        /// <summary>
        /// Not DataMember, so these are lost on save and must be assigned again after loading.
        /// </summary>
        internal MelmevoChannel YawRateChannel { get; set; }
        internal MelmevoChannel XAccelChannel { get; set; }
        /// <summary>
        /// Builds a new HeadingTitle on every read. Any mode other than "FCW Only" gets the AEB
        /// title. The elements are the mode and target type text, then speeds 75, 90 and 105 and
        /// accelerations 50, 60 and 70; in each numeric group, the first two set FixedUnit to empty
        /// and the last leaves it unset.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                return new HeadingTitle(TestMode == IIHSFCPSettings.TestModeFCWOnly ?
                    Properties.Resources.IIHSFCPHeadingFCW :
                    Properties.Resources.IIHSFCPHeadingAEB,
                    new List<HeadingTitle.TitleElemment>
                    {
                        new HeadingTitle.TitleElemment() { Text = TestMode, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Text = TargetType, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Value = 75, UnitType = ParameterUnitType.Speed, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Value = 90, UnitType = ParameterUnitType.Speed, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Value = 105, UnitType = ParameterUnitType.Speed },
                        new HeadingTitle.TitleElemment() { Value = 50, UnitType = ParameterUnitType.Acceleration, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Value = 60, UnitType = ParameterUnitType.Acceleration, FixedUnit = string.Empty },
                        new HeadingTitle.TitleElemment() { Value = 70, UnitType = ParameterUnitType.Acceleration }
                    });
            }
        }

        public string TargetType
        {
            get { return targetType; }
            set
            {
                if (targetType != value)
                {
                    targetType = value;
                    this.OnPropertyChanged(nameof(TargetType));
                }
            }
        }

        /// <summary>
        /// Created once and then reused, so callers all share the same dictionary instance.
        /// </summary>
        public Dictionary<string, string> TargetTypes
        {
            get
            {
                if (targetTypes == null)
                {
                    targetTypes = new Dictionary<string, string>
                    {
                        {
                            IIHSFCPSettings.TargetTypeCar, Properties.Resources.TargetTypeCar
                        },
                        {
                            IIHSFCPSettings.TargetTypeMotorcycle, Properties.Resources.TargetTypeMotorcycle
                        },
                        {
                            IIHSFCPSettings.TargetTypeTrailer, Properties.Resources.TargetTypeTrailer
                        }
                    };
                }

                return targetTypes;
            }
        }

        public string TestMode
        {
            get { return testMode; }
            set
            {
                if (testMode != value)
                {
                    testMode = value;
                    this.OnPropertyChanged(nameof(TestMode));
                }
            }
        }

        public Dictionary<string, string> TestModes
        {
            get
            {
                if (testModes == null)
                {
                    // Key and display text are the same constant, so mode names are not taken from
                    // resources.
                    testModes = new Dictionary<string, string>
                    {
                        {
                            IIHSFCPSettings.TestModeAEB, IIHSFCPSettings.TestModeAEB
                        },
                        {
                            IIHSFCPSettings.TestModeFCWOnly, IIHSFCPSettings.TestModeFCWOnly
                        }
                    };
                }

                return testModes;
            }
        }

        /// <summary>
        /// Compared by reference, so assigning a different ChannelInfo object with equal contents
        /// still counts as a change.
        /// </summary>
        public ChannelInfo FCWChannel
        {
            get { return fcwChannel; }
            set
            {
                if (!ReferenceEquals(fcwChannel, value))
                {
                    fcwChannel = value;
                    this.OnPropertyChanged(nameof(FCWChannel));
                }
            }
        }

        public double MinTimeBetweenRuns
        {
            get { return minTimeBetweenRuns; }
            set
            {
                if (minTimeBetweenRuns != value)
                {
                    minTimeBetweenRuns = value;
                    this.OnPropertyChanged(nameof(MinTimeBetweenRuns));
                }
            }
        }

        /// <summary>
        /// Fixed at 1, with no setter or backing field, so it is neither saved nor editable.
        /// </summary>
        public double YawRateThreshold
        {
            get { return 1; }
        }

        public bool EnableLateralDeviationConfirmation
        {
            get { return enableLateralDeviationConfirmation; }
            set
            {
                if (enableLateralDeviationConfirmation != value)
                {
                    enableLateralDeviationConfirmation = value;
                    this.OnPropertyChanged(nameof(EnableLateralDeviationConfirmation));
                }
            }
        }

        /// <summary>
        /// An FCW channel is required only in "FCW Only" mode: a null or empty channel returns
        /// FCWChannelMandatory and skips the base checks. In AEB mode the channel may be absent.
        /// </summary>
        protected override string ValidateOnConfigurationChange()
        {
            if (testMode == TestModeFCWOnly)
            {
                if (fcwChannel is null || fcwChannel.IsEmpty)
                {
                    return Properties.Resources.FCWChannelMandatory;
                }
            }
            return base.ValidateOnConfigurationChange();
        }

        /// <summary>
        /// Returns the IMU warning if any listed session lacks an IMU, and then base validation is
        /// not run. Entries whose Session is null are ignored, and a null Parent or list skips the
        /// check.
        /// </summary>
        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // Read once into a local, so the null check and Any work on the same object.
            var parent = Parent;
            if (parent?.SessionInfoList != null
                && parent.SessionInfoList.Any(s => s.Session is not null && !s.Session.HasImu))
            {
                return Properties.Resources.ImuRequiredWarning;
            }
            return base.ValidateData(availableChannelsFromData);
        }

        public double LateralDeviationMax
        {
            get { return lateralDeviationMax; }
            set
            {
                if (lateralDeviationMax != value)
                {
                    lateralDeviationMax = value;
                    this.OnPropertyChanged(nameof(LateralDeviationMax));
                }
            }
        }

        /// <summary>
        /// Plain flag saved with the settings; nothing in this class reads it.
        /// </summary>
        public bool UseStartSpeedAsPreFCPSpeed
        {
            get { return useStartSpeedAsPreFCPSpeed; }
            set
            {
                if (useStartSpeedAsPreFCPSpeed != value)
                {
                    useStartSpeedAsPreFCPSpeed = value;
                    this.OnPropertyChanged(nameof(UseStartSpeedAsPreFCPSpeed));
                }
            }
        }
    }
}
