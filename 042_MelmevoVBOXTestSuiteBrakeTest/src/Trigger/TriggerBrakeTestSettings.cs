/*
 * Serialisable settings for the trigger brake test, exposed for binding with change notifications.
 * StartOn is the channel that starts a run. The dedicated brake trigger channel needs no
 * threshold; any other channel uses startOnMinVal, which is stored in base units and shown in user
 * units. The channel list offered for StartOn is cached and rebuilt after channels refresh.
 * Changing the minimum trigger speed re-runs the MFDD check, which sets the MFDD invalid or
 * warning state.
 */
using System;
using System.Collections.Generic;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.VehicleChannels;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using System.Runtime.Serialization;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    [DataContract]
    public class TriggerBrakeTestSettings : BrakeTestSettingsBase
    {

        #region Constructor
        public TriggerBrakeTestSettings()
            : base()
        {
            // Defaults: automatic corrected distance on, with 100 for both the corrected distance
            // start speed and the minimum trigger speed.
            autoCorrectedDistance = true;
            correctedDistanceStartSpeed = 100;
            minimumTriggerSpeed = 100;

            // StartOn starts on the brake trigger channel, so no threshold is required until
            // another channel is chosen.
            StartOn = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger));

        }
        #endregion

        #region Private Members

        #region Serialised

        [DataMember]
        private double minimumTriggerSpeed;

        [DataMember]
        private ChannelInfo startOn;
        /// <summary>
        /// This field is internal because TriggerBrakeTestService reads the raw base-unit value for
        /// the gauge threshold.
        /// </summary>
        [DataMember]
        internal double startOnMinVal;

        /// <summary>
        /// Accuracy footer cells below this percentage are coloured green; it defaults to 3.
        /// </summary>
        [DataMember]
        private double accuracy = 3;
        /// <summary>
        /// This cache is not a DataMember, so it is rebuilt after loading and after each channel
        /// refresh.
        /// </summary>
        private List<ChannelInfo> availableCommonAdditionalChannelsAndBrakeTrigger;

        [DataMember]
        private bool autoCorrectedDistance;

        [DataMember]
        private double correctedDistanceStartSpeed;

        [DataMember]
        private bool resetConditionsDisabled;

        #endregion

        #endregion

        #region Protected Members

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // With the brake trigger channel, only the end speed appears in the heading. Any
                // other channel adds its caption and threshold.
                if (startOn != null && startOn.StandardChannel == VBoxChannel.BrakeTrigger)
                {
                    return new HeadingTitle(Resources.TriggerBrakeTestHeaderText1,
                                new List<HeadingTitle.TitleElemment>() { new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Speed, Value = this.endSpeed } });
                }

                string ch = (startOn != null && !startOn.IsEmpty) ? startOn.CaptionWithoutUnits : string.Empty;
                // Without a StartOn channel, the threshold is shown as a plain value with no unit.
                ParameterUnitType type = (startOn != null) ? startOn.Channel.GetUnitTypeForChannel() : ParameterUnitType.Regular;

                return new HeadingTitle(Resources.TriggerBrakeTestHeaderText2, new List<HeadingTitle.TitleElemment>() {
                new HeadingTitle.TitleElemment() { Text= ch },
                new HeadingTitle.TitleElemment() { UnitType = type, Value = this.startOnMinVal},
                new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Speed, Value = this.endSpeed}
                });
            }

        }
        #endregion

        #region Public Members

        public double MinimumTriggerSpeed
        {
            get
            {
                return minimumTriggerSpeed;
            }
            set
            {
                // MaxMfddStart is notified as well, since it depends on the minimum trigger speed.
                // CheckMFDD then re-evaluates the warning and invalid flags.
                if (minimumTriggerSpeed != value)
                {
                    minimumTriggerSpeed = value;
                    OnPropertyChanged(nameof(MinimumTriggerSpeed));
                    OnPropertyChanged(nameof(MaxMfddStart));
                    CheckMFDD();
                }
            }
        }

        public ChannelInfo StartOn
        {
            get { return startOn; }
            set
            {
                // Null is ignored, so StartOn stays non-null once set. Any real change resets the
                // threshold to 0, so a value entered for the previous channel is not carried over.
                if (startOn != value && value != null)
                {
                    startOn = value;
                    OnPropertyChanged(nameof(StartOn));
                    OnPropertyChanged(nameof(StartOnMinimumValRequired));
                    startOnMinVal = 0;
                    OnPropertyChanged(nameof(StartOnMinVal));
                }
            }
        }

        public double Accuracy
        {
            get { return accuracy; }
            set { if (accuracy != value) { accuracy = value; OnPropertyChanged(nameof(Accuracy)); } }
        }

        public bool StartOnMinimumValRequired
        {
            // This is true only for a chosen channel other than the brake trigger channel.
            get { return startOn != null && startOn.StandardChannel != VBoxChannel.BrakeTrigger; }
        }

        public double StartOnMinVal
        {
            // Conversion uses the current StartOn channel's units.
            get { return ConvertToUserUnit(startOnMinVal, StartOn); }
            set
            {
                // The incoming value is in user units and is compared with the stored value
                // converted to user units.
                if (StartOnMinVal != value)
                {
                    startOnMinVal = ConvertToBaseUnit(value, StartOn);
                    OnPropertyChanged(nameof(StartOnMinVal));
                }
            }
        }

        /// <summary>
        /// The list is built lazily. The parent's channels are copied and sorted, then the brake
        /// trigger channel is inserted at index 0, so it is always the first choice.
        /// </summary>
        [NoSnapShot]
        public List<ChannelInfo> AvailableCommonAdditionalChannelsAndBrakeTrigger
        {
            get
            {
                if (availableCommonAdditionalChannelsAndBrakeTrigger == null)
                {
                    availableCommonAdditionalChannelsAndBrakeTrigger = new List<ChannelInfo>();
                    if (Parent.AvailableCommonAdditionalChannels != null)
                    {
                        foreach (ChannelInfo c in Parent.AvailableCommonAdditionalChannels)
                        {
                            availableCommonAdditionalChannelsAndBrakeTrigger.Add(c);
                        }
                    }
                    availableCommonAdditionalChannelsAndBrakeTrigger.Sort();
                    availableCommonAdditionalChannelsAndBrakeTrigger.Insert(0, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger)));
                }
                return availableCommonAdditionalChannelsAndBrakeTrigger;
            }
        }

        public bool AutoCorrectedDistance
        {
            get { return autoCorrectedDistance; }
            set { if (autoCorrectedDistance != value) { autoCorrectedDistance = value; OnPropertyChanged(nameof(AutoCorrectedDistance)); } }
        }

        public double CorrectedDistanceStartSpeed
        {
            get { return correctedDistanceStartSpeed; }
            set
            {
                if (correctedDistanceStartSpeed != value)
                {
                    // The equality check uses the incoming value, but the stored value is the
                    // rounded one.
                    correctedDistanceStartSpeed = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(value, ParameterUnitType.Speed);
                    OnPropertyChanged(nameof(CorrectedDistanceStartSpeed));
                }
            }
        }

        public bool ResetConditionsDisabled
        {
            get { return resetConditionsDisabled; }
            set { if (resetConditionsDisabled != value) { resetConditionsDisabled = value; OnPropertyChanged(nameof(ResetConditionsDisabled)); } }
        }
        #endregion

        #region Event Handlers

        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            // Clearing the cache makes the next read rebuild the list from the refreshed parent
            // channels. StartOn is re-notified so bound selectors can match it again.
            availableCommonAdditionalChannelsAndBrakeTrigger = null;
            OnPropertyChanged(nameof(AvailableCommonAdditionalChannelsAndBrakeTrigger));
            OnPropertyChanged(nameof(StartOn));
        }
        protected override void CheckMFDD()
        {
            // In speed mode, the MFDD end is used as is. Otherwise it is a percentage of the
            // minimum trigger speed: with 100 and 10, it gives 10.
            double displayedEndSpeed = (MfddSpeedType) ? MfddEndWithoutUnitConversion : minimumTriggerSpeed * MfddEndWithoutUnitConversion / 100;

            // In speed mode, an end speed above the MFDD end marks the settings invalid.
            MfddInvalid = MfddSpeedType && endSpeed > displayedEndSpeed;

            if (!MfddSpeedType)
            {
                // The message shows the trigger speed this end speed would need. For example, an
                // end speed of 10 at 10% gives 100.
                MfddWarningMessage = String.Format(Resources.MFDDWarningMessage, CommonFunctions.Instance.GetFormattedValueWithUnits(endSpeed * 100 / MfddEndPercentage, ParameterUnitType.Speed));
            }
            // In percentage mode, the same comparison raises only a warning, not an invalid state.
            MfddWarning = !MfddSpeedType && endSpeed > displayedEndSpeed;

        }
        #endregion
    }

}
