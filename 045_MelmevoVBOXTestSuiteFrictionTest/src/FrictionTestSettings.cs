/*
 * Holds and serializes the friction test configuration: identification text, vehicle mass,
 * throttle and per-wheel speed channels, driven axles, slip and throttle-rate pass bands, start
 * speed and the end slip threshold. Setters notify only on real changes. Channel setters also turn
 * a blank channel choice into null, and switching an axle off clears its two wheel channels. The
 * heading and the configuration check read this state together with the parent view model and its
 * service, so Parent must be set before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using static Melmevo.VBOXTestSuite.PluginBase.HeadingTitle;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    [DataContract]
    public class FrictionTestSettings : SettingsBase
    {
        /// <summary>
        /// The private fields carry DataMember, so the configuration is persisted through its
        /// backing fields rather than through the properties.
        /// </summary>
        [DataMember]
        private bool omitCalibration;
        [DataMember]
        private string testRequestNo;
        [DataMember]
        private DateTime date;
        [DataMember]
        private string track;
        [DataMember]
        private string vehicle;
        [DataMember]
        private string driver;
        [DataMember]
        private double vehicleMass;
        [DataMember]
        private ChannelInfo throttlePositionChannel;
        [DataMember]
        private ChannelInfo flWheelChannel;
        [DataMember]
        private bool fWheelDriven;
        [DataMember]
        private ChannelInfo frWheelChannel;
        [DataMember]
        private ChannelInfo rlWheelChannel;
        [DataMember]
        private bool rWheelDriven;
        [DataMember]
        private ChannelInfo rrWheelChannel;
        [DataMember]
        private double slipPercentageHigh;
        [DataMember]
        private double slipPercentageLow;
        [DataMember]
        private double throttleRateStdDevLow;
        [DataMember]
        private double throttleRateStdDevHigh;
        [DataMember]
        private double throttleRateAverageLow;
        [DataMember]
        private double throttleRateAverageHigh;
        [DataMember]
        private double startSpeed;
        [DataMember]
        private double endSlipPercentage;

        public bool OmitCalibration { get { return omitCalibration; } set { if (omitCalibration != value) { omitCalibration = value; OnPropertyChanged(nameof(OmitCalibration)); } }
        }
        public string TestRequestNo { get => testRequestNo;
            set { if (testRequestNo != value) { testRequestNo = value; OnPropertyChanged(nameof(TestRequestNo)); } } }
        public DateTime Date { get => date;
            set { if (date != value) { date = value; OnPropertyChanged(nameof(Date)); } } }
        public string Track { get => track; set { if (track != value) { track = value; OnPropertyChanged(nameof(Track)); } } }
        public string Vehicle { get => vehicle; set { if (vehicle != value) { vehicle = value; OnPropertyChanged(nameof(Vehicle)); } } }
        public string Driver { get => driver; set { if (driver != value) { driver = value; OnPropertyChanged(nameof(Driver)); } } }
        /// <summary>
        /// Mass must be above zero for the configuration to pass its check.
        /// </summary>
        public double VehicleMass { get => vehicleMass; set { if (vehicleMass != value) { vehicleMass = value; OnPropertyChanged(nameof(VehicleMass)); } } }
        public ChannelInfo ThrottlePositionChannel
        {
            get => throttlePositionChannel;
            set
            {
                // Assigning null is ignored, so the stored channel can be cleared only by passing
                // a blank ChannelInfo.
                if (throttlePositionChannel != value && value!=null)
                {
                    // A ChannelInfo with an empty name and no standard channel means no selection
                    // and is stored as null.
                    throttlePositionChannel = value.ChannelName == string.Empty && value.StandardChannel == VBoxChannel.None ? null : value;
                    OnPropertyChanged(nameof(ThrottlePositionChannel));
                }
            }
        }

        /// <summary>
        /// Derived channel named after the throttle channel with a _Rate suffix, in %/s; for
        /// example, Throttle becomes Throttle_Rate. A new instance is built on each read, and
        /// ThrottlePositionChannel must not be null here.
        /// </summary>
        internal MelmevoChannel ThrottlePositionRateChannel => new MelmevoChannel(ThrottlePositionChannel.ChannelName + "_Rate", 0, "%/s");

        public ChannelInfo FLWheelChannel
        {
            get => flWheelChannel;
            set
            {
                if (flWheelChannel != value && value != null)
                {
                    // Same blank-to-null rule as the throttle channel; the configuration check
                    // counts which wheel channels are left null.
                    flWheelChannel = value.ChannelName == string.Empty && value.StandardChannel == VBoxChannel.None ? null : value;
                    OnPropertyChanged(nameof(FLWheelChannel));
                }
            }
        }
        public bool FWheelDriven
        {
            get => fWheelDriven;
            set
            {
                if (fWheelDriven != value)
                {
                    fWheelDriven = value;
                    OnPropertyChanged(nameof(FWheelDriven));
                    // Turning front drive off writes the fields directly, because the channel
                    // setters ignore null. It then raises notifications for both channels so
                    // bindings refresh.
                    if (!fWheelDriven)
                    {
                        flWheelChannel = null;
                        frWheelChannel = null;
                        OnPropertyChanged(nameof(FLWheelChannel));
                        OnPropertyChanged(nameof(FRWheelChannel));
                    }
                }
            }
        }
        public ChannelInfo FRWheelChannel
        {
            get => frWheelChannel;
            set
            {
                if (frWheelChannel != value && value != null)
                {
                    frWheelChannel = value.ChannelName == string.Empty && value.StandardChannel == VBoxChannel.None ? null : value;
                    OnPropertyChanged(nameof(FRWheelChannel));
                }
            }
        }
        public ChannelInfo RLWheelChannel
        {
            get => rlWheelChannel;
            set
            {
                if (rlWheelChannel != value && value != null)
                {
                    rlWheelChannel = value.ChannelName == string.Empty && value.StandardChannel == VBoxChannel.None ? null : value;
                    OnPropertyChanged(nameof(RLWheelChannel));
                }
            }
        }
        public bool RWheelDriven
        {
            get => rWheelDriven;
            set
            {
                if (rWheelDriven != value)
                {
                    rWheelDriven = value;
                    OnPropertyChanged(nameof(RWheelDriven));
                    // Mirrors the front axle: switching rear drive off clears both rear channels
                    // through their fields.
                    if (!rWheelDriven)
                    {
                        rlWheelChannel = null;
                        rrWheelChannel = null;
                        OnPropertyChanged(nameof(RLWheelChannel));
                        OnPropertyChanged(nameof(RRWheelChannel));
                    }
                }
            }
        }
        public ChannelInfo RRWheelChannel
        {
            get => rrWheelChannel;
            set
            {
                if (rrWheelChannel != value && value != null)
                {
                    rrWheelChannel = value.ChannelName == string.Empty && value.StandardChannel == VBoxChannel.None ? null : value;
                    OnPropertyChanged(nameof(RRWheelChannel));
                }
            }
        }

        /// <summary>
        /// Slip band; the configuration check requires low to be no higher than high.
        /// </summary>
        public double SlipPercentageHigh { get => slipPercentageHigh;
            set { if (slipPercentageHigh != value) { slipPercentageHigh = value; OnPropertyChanged(nameof(SlipPercentageHigh)); } } }
        public double SlipPercentageLow { get => slipPercentageLow;
            set { if (slipPercentageLow != value) { slipPercentageLow = value; OnPropertyChanged(nameof(SlipPercentageLow)); } } }
        /// <summary>
        /// Throttle rate bands; low is checked against high only while a throttle channel is
        /// selected.
        /// </summary>
        public double ThrottleRateStdDevLow { get => throttleRateStdDevLow;
            set { if (throttleRateStdDevLow != value) { throttleRateStdDevLow = value; OnPropertyChanged(nameof(ThrottleRateStdDevLow)); } } }
        public double ThrottleRateStdDevHigh { get => throttleRateStdDevHigh;
            set { if (throttleRateStdDevHigh != value) { throttleRateStdDevHigh = value; OnPropertyChanged(nameof(ThrottleRateStdDevHigh)); } } }
        public double ThrottleRateAverageLow { get => throttleRateAverageLow;
            set { if (throttleRateAverageLow != value) { throttleRateAverageLow = value; OnPropertyChanged(nameof(ThrottleRateAverageLow)); } } }
        public double ThrottleRateAverageHigh { get => throttleRateAverageHigh;
            set { if (throttleRateAverageHigh != value) { throttleRateAverageHigh = value; OnPropertyChanged(nameof(ThrottleRateAverageHigh)); } } }
        public double StartSpeed { get => startSpeed;
            set { if (startSpeed != value) { startSpeed = value; OnPropertyChanged(nameof(StartSpeed)); } } }
        /// <summary>
        /// Reads the stored threshold rounded to the decimal places of the shared format options;
        /// for example, 12.345 with 1 place reads as 12.3. The setter compares and stores the
        /// unrounded value.
        /// </summary>
        public double EndSlipPercentage { get => Math.Round(endSlipPercentage, (int)((GpsDataTypeOptions)FormatOptions.Instance.Can).DecimalPlaces);
            set { if (endSlipPercentage != value) { endSlipPercentage = value; OnPropertyChanged(nameof(EndSlipPercentage)); } } }

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // The heading shows the start speed as a speed value and the unrounded end slip as
                // text. It shows the using or not using IMU text only in online mode with a known
                // IMU state on the FrictionTestViewModel parent; otherwise it shows a single
                // space.
                return new HeadingTitle (
                Properties.Resources.Heading,
                new List<TitleElemment>
                {
                new TitleElemment { Value = startSpeed, UnitType = ParameterUnitType.Speed },
                new TitleElemment { Text = endSlipPercentage.ToString() },
                new TitleElemment { Text = Parent.IsInOnlineMode && ((FrictionTestViewModel)Parent).HasIMU.HasValue ?((FrictionTestViewModel)Parent).HasIMU.Value ?
                Properties.Resources.UsingIMU : Properties.Resources.NotUsingIMU : " " },
            }
            );
            }
        }

        /// <summary>
        /// New settings start dated today and front-driven, with the rear axle off.
        /// </summary>
        public FrictionTestSettings()
        {
            date = DateTime.Today;
            fWheelDriven = true;
        }

        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // No check is made against the channels present in loaded data; any list passes.
            return null;
        }

        /// <summary>
        /// Runs the checks in order and returns the first failing message, or null when all pass,
        /// so a later rule is reported only once the earlier ones are met.
        /// </summary>
        protected override string ValidateOnConfigurationChange()
        {
            // Mass must be strictly positive; 0, the default, fails first.
            if (vehicleMass <= 0)
            {
                return Properties.Resources.VehicleMassRequired;
            }
            else if (flWheelChannel==null&&frWheelChannel==null&&rlWheelChannel==null&&rrWheelChannel==null)
            {
                // Reached when all four wheel channels are null, for example after both axles are
                // switched off.
                return Properties.Resources.DrivenWheelRequired;
            }
            else if (ThrottlePositionChannel != null && (ThrottleRateStdDevLow > ThrottleRateStdDevHigh || ThrottleRateAverageLow > ThrottleRateAverageHigh))
            {
                // Band checks apply only when a throttle channel is selected; for example, an
                // average low of 5 with a high of 3 fails.
                return Properties.Resources.PassConditionRangeValidation;
            }
            else if (Parent.GetService().ChannelsToCalibrate(Parent, typeof(SteadySpeedCalibration)).Select(c => c.Name).Distinct().Count() 
                != Parent.GetService().ChannelsToCalibrate(Parent, typeof(SteadySpeedCalibration)).Count())
            {
                // The duplicate test compares the distinct name count with the total: names A, A,
                // B give 2 against 3 and fail. The service is queried twice, once for each count.
                return Properties.Resources.DuplicateWheelSpeedChannels;
            }
            else if (slipPercentageLow > slipPercentageHigh)
            {
                // The slip band must have low no higher than high; equal bounds pass.
                return Properties.Resources.SlipRangeValidation;
            }
            return null;
        }
    }
}
