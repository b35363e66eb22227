/*
 * Holds the R78 brake test settings: trigger speed, smoothing, brake force zeroing, one or two
 * start conditions with their thresholds, the hand and foot brake force channels, the analysis
 * window percentages and the corrected-distance options. Only fields marked DataMember take part
 * in data-contract serialization; the second-start flag and its command carry no such mark.
 * Setters notify only when the value changes, and assigning a start channel resets that channel's
 * threshold to zero. When brake force zeroing is on, the ...ChannelToUse properties swap a channel
 * for one named with the accel-offset calibration's postfix, matching the channels the service
 * lists for that calibration.
 */
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions.Win;
using Melmevo.VBOXTestSuite.PluginBase.Share;
using Melmevo.VBOXTestSuite.PluginBase.Abstractions;
using Melmevo.WPF.Utilities;
using System.Windows;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    /// <summary>
    /// R78 Brake Test Settings
    /// </summary>
    public class R78BrakeTestSettings : BrakeTestSettingsBase
    {

        /// <summary>
        /// Default 100. In percentage mode, CheckMFDD treats the MFDD end value as a percentage of
        /// this speed.
        /// </summary>
        [DataMember]
        private double minimumTriggerSpeed;

        [DataMember]
        private bool smoothAcceleration;

        [DataMember]
        private int smoothLevel;

        /// <summary>
        /// When true, the ...ChannelToUse properties return channels named with the calibration
        /// postfix.
        /// </summary>
        [DataMember]
        private bool zerosBrakeForceChannel;

        /// <summary>
        /// The StartOn setter ignores null, so once set this stays non-null through the property.
        /// </summary>
        [DataMember]
        private ChannelInfo startOn;

        [DataMember]
        private ChannelInfo startOn2;

        private Melmevo.Core.MelmevoCommand addOrRemove2ndStartConditionCommand;
        /// <summary>
        /// Not marked DataMember, unlike startOn2 and the threshold fields.
        /// </summary>
        private bool hasSecondStartCondition;

        [DataMember]
        private ChannelInfo handControlBrakeForceChannel;
        [DataMember]
        private ChannelInfo footControlBrakeForceChannel;

        /// <summary>
        /// Percentage of a run's start speed that the service uses as the start threshold of the
        /// analysis window.
        /// </summary>
        [DataMember]
        private double brakeForceAnalysisStartPercentage = 80;

        /// <summary>
        /// Percentage of the start speed used as the end threshold.
        /// </summary>
        [DataMember]
        private double brakeForceAnalysisEndPercentage = 10;

        /// <summary>
        /// Stored in base units. It is internal so the service's trigger gauge can compare raw
        /// readings against it, and its sign sets the comparison direction there.
        /// </summary>
        [DataMember]
        internal double startOnMinVal = 0;

        /// <summary>
        /// Threshold for the second start condition, also stored in base units.
        /// </summary>
        [DataMember]
        internal double startOnMinVal2 = 0;

        [DataMember]
        private bool autoCorrectedDistance;

        [DataMember]
        private double correctedDistanceStartSpeed;

        /// <summary>
        /// Sets defaults: corrected distance on from 100, a minimum trigger speed of 100, and a
        /// start channel with the standard-channel value 288230376151711744. HeadingWithParameters
        /// and StartOnMinimumValRequired both treat that value specially. Going through the StartOn
        /// setter also zeroes startOnMinVal.
        /// </summary>
        public R78BrakeTestSettings()
        {
            autoCorrectedDistance = true;
            correctedDistanceStartSpeed = 100;
            minimumTriggerSpeed = 100;
            StartOn = new ChannelInfo(new MelmevoChannel(string.Empty, 0, (VBoxChannel)288230376151711744L), null);
        }

        protected override void Initialise()
        {
            base.Initialise();
            // Set after the base call, so this value replaces anything the base initialisation
            // assigns.
            MaxBetweenTestRuns = true;
        }

        /// <summary>
        /// With the standard-channel value 288230376151711744 as the start channel, the heading
        /// shows only the end speed. Otherwise it shows the start channel caption, the stored
        /// threshold and the end speed.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                if (startOn != null && (long)startOn.StandardChannel == 288230376151711744L)
                {
                    return new HeadingTitle(Properties.Resources.TriggerBrakeTestHeaderText1, new System.Collections.Generic.List<HeadingTitle.TitleElemment>()
                        {
                            new HeadingTitle.TitleElemment(){UnitType = ParameterUnitType.Speed, Value = endSpeed},
                        }); ;
                }
                // An empty or missing start channel contributes empty text, and the unit type then
                // falls back to None.
                string startValue = startOn?.IsEmpty == false ? startOn.CaptionWithoutUnits : string.Empty;
                ParameterUnitType? startType = startOn?.Channel.GetUnitTypeForChannel();
                return new HeadingTitle(Properties.Resources.TriggerBrakeTestHeaderText2, new System.Collections.Generic.List<HeadingTitle.TitleElemment>()
                        {
                            new HeadingTitle.TitleElemment(){Text = startValue},
                            new HeadingTitle.TitleElemment(){UnitType = startType ?? ParameterUnitType.None, Value = startOnMinVal},
                            new HeadingTitle.TitleElemment(){UnitType = ParameterUnitType.Speed, Value = endSpeed},
                        });
            }
        }

        public double MinimumTriggerSpeed
        {
            get
            {
                return minimumTriggerSpeed;
            }

            set
            {
                if (minimumTriggerSpeed != value)
                {
                    minimumTriggerSpeed = value;
                    OnPropertyChanged(nameof(MinimumTriggerSpeed));
                    // Only this setter rechecks the MFDD state, because CheckMFDD reads
                    // minimumTriggerSpeed.
                    CheckMFDD();
                }
            }
        }

        public bool SmoothAcceleration
        {
            get
            {
                return smoothAcceleration;
            }

            set
            {
                if (smoothAcceleration != value)
                {
                    smoothAcceleration = value;
                    OnPropertyChanged(nameof(SmoothAcceleration));
                }
            }
        }

        public int SmoothLevel
        {
            get
            {
                return smoothLevel;
            }

            set
            {
                if (smoothLevel != value)
                {
                    smoothLevel = value;
                    OnPropertyChanged(nameof(SmoothLevel));
                }
            }
        }

        public bool ZerosBrakeForceChannel
        {
            get
            {
                return zerosBrakeForceChannel;
            }

            set
            {
                if (zerosBrakeForceChannel != value)
                {
                    zerosBrakeForceChannel = value;
                    OnPropertyChanged(nameof(ZerosBrakeForceChannel));
                }
            }
        }

        public ChannelInfo StartOn
        {
            get
            {
                return startOn;
            }

            set
            {
                // Null or the same instance is ignored. A new channel resets the threshold to 0
                // and re-announces the threshold and its required flag, because both depend on the
                // channel.
                if (!ReferenceEquals(startOn, value) && value != null)
                {
                    startOn = value;
                    OnPropertyChanged(nameof(StartOn));
                    OnPropertyChanged(nameof(StartOnMinimumValRequired));
                    startOnMinVal = 0;
                    OnPropertyChanged(nameof(StartOnMinVal));
                }
            }
        }

        public ChannelInfo StartOn2
        {
            get
            {
                return startOn2;
            }

            set
            {
                // Same rule as StartOn, applied to the second threshold.
                if (!ReferenceEquals(startOn2, value) && value != null)
                {
                    startOn2 = value;
                    OnPropertyChanged(nameof(StartOn2));
                    OnPropertyChanged(nameof(StartOnMinimumValRequired2));
                    startOnMinVal2 = 0;
                    OnPropertyChanged(nameof(StartOnMinVal2));
                }
            }
        }

        /// <summary>
        /// Created on first read, then reused.
        /// </summary>
        public Melmevo.Core.MelmevoCommand AddOrRemove2ndStartConditionCommand => addOrRemove2ndStartConditionCommand ?? (addOrRemove2ndStartConditionCommand =
                        new Melmevo.Core.Win.MelmevoCommand(AddOrRemove2ndStartCondition, CanAddOrRemove2ndStartCondition));

        private bool CanAddOrRemove2ndStartCondition(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is unboxed, so it must be a boolean. False clears StartOn2 through its
        /// setter, which also resets the second threshold unless StartOn2 already is
        /// ChannelInfo.Empty.
        /// </summary>
        private void AddOrRemove2ndStartCondition(object parameter)
        {
            if((bool)parameter == false)
            {
                StartOn2 = ChannelInfo.Empty;
            }
            HasSecondStartCondition = (bool)parameter;
            // Raised here because StartOnMinimumValRequired2 reads hasSecondStartCondition, and
            // the HasSecondStartCondition setter does not announce it.
            OnPropertyChanged(nameof(StartOnMinimumValRequired2));
        }

        public bool HasSecondStartCondition
        {
            get
            {
                return hasSecondStartCondition;
            }

            set
            {
                if (hasSecondStartCondition != value)
                {
                    hasSecondStartCondition = value;
                    this.RaisePropertyChanged(nameof(HasSecondStartCondition));
                }
            }
        }

        public ChannelInfo StartOnChannelToUse
        {
            get
            {
                // Returns a new, calibrated channel only when zeroing is on and StartOn is a
                // non-empty channel other than the standard-channel value 288230376151711744. The
                // new channel keeps the same units and has the calibration postfix appended to its
                // name. In every other case StartOn itself is returned.
                if (StartOn != null && !StartOn.IsEmpty &&
                    (long)StartOn.StandardChannel != 288230376151711744L &&
                    ZerosBrakeForceChannel)
                {
                    return new ChannelInfo(new MelmevoChannel(
                        StartOn.ChannelName + ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix,
                        0, StartOn.Units), null);
                }
                return StartOn;
            }
        }

        public ChannelInfo StartOn2ChannelToUse
        {
            get
            {
                // Same rule for StartOn2; it does not check HasSecondStartCondition.
                if (StartOn2 != null && !StartOn2.IsEmpty &&
                    (long)StartOn2.StandardChannel != 288230376151711744L &&
                    ZerosBrakeForceChannel)
                {
                    return new ChannelInfo(new MelmevoChannel(
                        StartOn2.ChannelName + ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix,
                        0, StartOn2.Units), null);
                }
                return StartOn2;
            }
        }

        public double BrakeForceAnalysisStartPercentage
        {
            get
            {
                return brakeForceAnalysisStartPercentage;
            }

            set
            {
                if (brakeForceAnalysisStartPercentage != value)
                {
                    brakeForceAnalysisStartPercentage = value;
                    OnPropertyChanged(nameof(BrakeForceAnalysisStartPercentage));
                }
            }
        }
        

        public double BrakeForceAnalysisEndPercentage
        {
            get
            {
                return brakeForceAnalysisEndPercentage;
            }

            set
            {
                if (brakeForceAnalysisEndPercentage != value)
                {
                    brakeForceAnalysisEndPercentage = value;
                    OnPropertyChanged(nameof(BrakeForceAnalysisEndPercentage));
                }
            }
        }

        public ChannelInfo HandControlBrakeForceChannel
        {
            get
            {
                return handControlBrakeForceChannel;
            }

            set
            {
                // Unlike StartOn, null is accepted here, which clears the channel.
                if (!ReferenceEquals(handControlBrakeForceChannel, value))
                {
                    handControlBrakeForceChannel = value;
                    OnPropertyChanged(nameof(HandControlBrakeForceChannel));
                }
            }
        }

        public ChannelInfo HandControlBrakeForceChannelToUse
        {
            get
            {
                // Same swap as the start channels, but without the standard-channel check.
                if(HandControlBrakeForceChannel != null && ! HandControlBrakeForceChannel.IsEmpty &&
                    ZerosBrakeForceChannel
                    )
                {
                    return new ChannelInfo(new MelmevoChannel(HandControlBrakeForceChannel.ChannelName + ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix, 0, HandControlBrakeForceChannel.Units), null);
                }
                return HandControlBrakeForceChannel;
            }
        }

        public ChannelInfo FootControlBrakeForceChannel
        {
            get
            {
                return footControlBrakeForceChannel;
            }

            set
            {
                // Null is accepted, as for the hand brake force channel.
                if (!ReferenceEquals(footControlBrakeForceChannel, value))
                {
                    footControlBrakeForceChannel = value;
                    OnPropertyChanged(nameof(FootControlBrakeForceChannel));
                }
            }
        }

        public ChannelInfo FootControlBrakeForceChannelToUse
        {
            get
            {
                // Same swap as the hand brake force channel.
                if (FootControlBrakeForceChannel != null && !FootControlBrakeForceChannel.IsEmpty && ZerosBrakeForceChannel
                    )
                {
                    return new ChannelInfo(new MelmevoChannel(FootControlBrakeForceChannel.ChannelName + ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix, 0, FootControlBrakeForceChannel.Units), null);
                }
                return FootControlBrakeForceChannel;
            }
        }

        /// <summary>
        /// True when a start channel exists and is not the standard-channel value
        /// 288230376151711744. It does not check IsEmpty.
        /// </summary>
        public bool StartOnMinimumValRequired => startOn != null && (long)startOn.StandardChannel != 288230376151711744L;

        public double StartOnMinVal
        {
            // Read back in the user's units; the field itself stays in base units.
            get => ConvertToUserUnit(startOnMinVal, StartOn, 1);
            set
            {
                // The user value is compared with the stored value in user units.
                if (StartOnMinVal != value)
                {
                    // Converted to base units before storing, using StartOn's units, so change
                    // StartOn before setting this value.
                    startOnMinVal = ConvertToBaseUnit(value, StartOn, 1);
                    OnPropertyChanged(nameof(StartOnMinVal));
                }
            }
        }


        /// <summary>
        /// Also requires the second condition to be active and StartOn2 to be non-empty.
        /// </summary>
        public bool StartOnMinimumValRequired2 => hasSecondStartCondition && startOn2 != null && !startOn2.IsEmpty && (long)startOn2.StandardChannel != 288230376151711744L;

        public double StartOnMinVal2
        {
            get => ConvertToUserUnit(startOnMinVal2, StartOn2, 1);
            set
            {
                // Compared in user units, as for StartOnMinVal, then stored in base units using
                // StartOn2's units.
                if (StartOnMinVal2 != value)
                {
                    startOnMinVal2 = ConvertToBaseUnit(value, StartOn2, 1);
                    OnPropertyChanged(nameof(StartOnMinVal2));
                }
            }
        }

        public bool AutoCorrectedDistance
        {
            get
            {
                return autoCorrectedDistance;
            }

            set
            {
                if (autoCorrectedDistance != value)
                {
                    autoCorrectedDistance = value;
                    OnPropertyChanged(nameof(AutoCorrectedDistance));
                }
            }
        }

        public double CorrectedDistanceStartSpeed
        {
            get
            {
                return correctedDistanceStartSpeed;
            }

            set
            {
                if (correctedDistanceStartSpeed != value)
                {
                    // The new value is rounded per the user's unit settings before it is stored.
                    // The change check uses the unrounded value, so a value that rounds to the
                    // current one still raises a notification.
                    correctedDistanceStartSpeed = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(value, ParameterUnitType.Speed);
                    OnPropertyChanged(nameof(CorrectedDistanceStartSpeed));
                }
            }
        }

        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            // Re-announces StartOn after a channel refresh, so listeners read it again.
            OnPropertyChanged(nameof(StartOn));
        }

        protected override void CheckMFDD()
        {
            // Works out the end-speed limit. In speed mode the MFDD end value is used as it is.
            // Otherwise it is taken as a percentage of minimumTriggerSpeed: 100 with an end value
            // of 10 gives 10.
            var minimumTriggerSpeedInKMH = MfddSpeedType ? MfddEndWithoutUnitConversion : minimumTriggerSpeed * MfddEndWithoutUnitConversion / 100.0;

            // An end speed above the limit makes MFDD invalid only in speed mode. In percentage
            // mode the same case raises a warning instead.
            MfddInvalid = MfddSpeedType && endSpeed > minimumTriggerSpeedInKMH;

            if (!MfddSpeedType)
            {
                // Shows endSpeed scaled back by MfddEndPercentage: an end speed of 10 at 10
                // percent shows 100.
                MfddWarningMessage = string.Format(Properties.Resources.MFDDWarningMessage, CommonFunctions.Instance.GetFormattedValueWithUnits(
                    endSpeed * 100 / MfddEndPercentage, ParameterUnitType.Speed));
            }

            MfddWarning = !MfddSpeedType && endSpeed > minimumTriggerSpeedInKMH;
        }
    }
}
