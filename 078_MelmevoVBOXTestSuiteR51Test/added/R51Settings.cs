using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.R51Test.Properties;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The settings of the R51 test: the microphone, engine speed, gear, temperature and wind
    /// channels that its columns and corrected microphone channels are made from, the start trigger
    /// (a channel or the start line gate), the start line offset, the noise limits the report
    /// colours its rows by, and the reference points the session data names from the engine
    /// location.
    /// </summary>
    [DataContract]
    public class R51Settings : SettingsBase
    {
        private const string StartLineGateKey = "StartLine";

        [DataMember]
        private ChannelInfo microphoneChannel1;
        [DataMember]
        private ChannelInfo microphoneChannel2;
        [DataMember]
        private ChannelInfo rpmChannel;
        [DataMember]
        private ChannelInfo gear;
        [DataMember]
        private ChannelInfo temperature;
        [DataMember]
        private ChannelInfo windSpeed;
        [DataMember]
        private double maxWindSpeed = 5; // m/s
        [DataMember]
        private ChannelOrGate startOn;
        [DataMember]
        private double startOnVal;
        [DataMember]
        private double startLineOffset = 30; // metre, from the start line to AA'
        [DataMember]
        private double wotMaxNoise = 72; // dB(A)
        [DataMember]
        private double steadySpeedMaxNoise = 72; // dB(A), the limit of Lurban
        [DataMember]
        private string startReferencePoint = string.Empty;
        [DataMember]
        private string endReferencePoint = string.Empty;

        public ChannelInfo MicrophoneChannel1
        {
            get { return microphoneChannel1; }
            set { if (microphoneChannel1 != value) { microphoneChannel1 = value; OnPropertyChanged("MicrophoneChannel1"); } }
        }

        public ChannelInfo MicrophoneChannel2
        {
            get { return microphoneChannel2; }
            set { if (microphoneChannel2 != value) { microphoneChannel2 = value; OnPropertyChanged("MicrophoneChannel2"); } }
        }

        public ChannelInfo RPMChannel
        {
            get { return rpmChannel; }
            set { if (rpmChannel != value) { rpmChannel = value; OnPropertyChanged("RPMChannel"); } }
        }

        public ChannelInfo Gear
        {
            get { return gear; }
            set { if (gear != value) { gear = value; OnPropertyChanged("Gear"); } }
        }

        public ChannelInfo Temperature
        {
            get { return temperature; }
            set { if (temperature != value) { temperature = value; OnPropertyChanged("Temperature"); } }
        }

        public ChannelInfo WindSpeed
        {
            get { return windSpeed; }
            set { if (windSpeed != value) { windSpeed = value; OnPropertyChanged("WindSpeed"); } }
        }

        /// <summary>Samples above this wind speed are not valid in a run.</summary>
        public double MaxWindSpeed
        {
            get { return maxWindSpeed; }
            set { if (maxWindSpeed != value) { maxWindSpeed = value; OnPropertyChanged("MaxWindSpeed"); } }
        }

        /// <summary>The channel or the gate that starts a run.</summary>
        public ChannelOrGate StartOn
        {
            get { return startOn; }
            set
            {
                if (startOn != value)
                {
                    startOn = value;
                    OnPropertyChanged("StartOn");
                    startOnVal = 0;
                    OnPropertyChanged("StartOnVal");
                }
            }
        }

        /// <summary>The value of the start channel that starts a run, in the channel's user unit.</summary>
        public double StartOnVal
        {
            get { return ConvertToUserUnit(startOnVal, StartOn?.Channel, 1); }
            set
            {
                if (StartOnVal != value)
                {
                    startOnVal = ConvertToBaseUnit(value, StartOn?.Channel, 1);
                    OnPropertyChanged("StartOnVal");
                }
            }
        }

        /// <summary>The distance in metres from the start trigger to the line AA'.</summary>
        public double StartLineOffset
        {
            get { return startLineOffset; }
            set { if (startLineOffset != value) { startLineOffset = value; OnPropertyChanged("StartLineOffset"); } }
        }

        /// <summary>The limit of the full throttle (WOT) noise level LWOT, dB(A).</summary>
        public double WotMaxNoise
        {
            get { return wotMaxNoise; }
            set { if (wotMaxNoise != value) { wotMaxNoise = value; OnPropertyChanged("WotMaxNoise"); } }
        }

        /// <summary>The limit of the urban noise level LUrban worked out with the steady speed runs, dB(A).</summary>
        public double SteadySpeedMaxNoise
        {
            get { return steadySpeedMaxNoise; }
            set { if (steadySpeedMaxNoise != value) { steadySpeedMaxNoise = value; OnPropertyChanged("SteadySpeedMaxNoise"); } }
        }

        /// <summary>The name of the point of the vehicle whose passing of AA' starts the measured run (empty while no engine location is defined).</summary>
        public string StartReferencePoint
        {
            get { return startReferencePoint; }
            set { if (startReferencePoint != value) { startReferencePoint = value; OnPropertyChanged("StartReferencePoint"); } }
        }

        /// <summary>The name of the point of the vehicle whose passing of BB' ends the measured run.</summary>
        public string EndReferencePoint
        {
            get { return endReferencePoint; }
            set { if (endReferencePoint != value) { endReferencePoint = value; OnPropertyChanged("EndReferencePoint"); } }
        }

        /// <summary>
        /// The heading: the measured zone from the start line offset to 20 m after it (AA' to BB'),
        /// in the user's distance unit, and the vehicle's reference points where they are named.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                var startInUserUnit = ConvertToUserUnit(startLineOffset, ParameterUnitType.Distance, 1) + " " + FormatOptions.Instance.Distance.Units.LocalisedString();
                var endInUserUnit = ConvertToUserUnit(startLineOffset + R51Condition.TestDistance, ParameterUnitType.Distance, 1) + " " + FormatOptions.Instance.Distance.Units.LocalisedString();
                bool referencePointsNamed = !string.IsNullOrEmpty(StartReferencePoint) && !string.IsNullOrEmpty(EndReferencePoint);
                return new HeadingTitle(referencePointsNamed ? Resources.HeaderTextWithReferencePoints : Resources.HeaderText,
                    new List<HeadingTitle.TitleElemment>
                    {
                        new HeadingTitle.TitleElemment { Text = startInUserUnit },
                        new HeadingTitle.TitleElemment { Text = endInUserUnit },
                        new HeadingTitle.TitleElemment { Text = StartReferencePoint },
                        new HeadingTitle.TitleElemment { Text = EndReferencePoint },
                    });
            }
        }

        /// <summary>The start line is the gate the test asks to be marked.</summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                yield return new GateInfo(StartLineGateKey, Resources.StartLine, false, Colors.Green, false, GateInfo.GateType.Line, 2 * 10);
            }
        }

        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            return startOn != null && startOn.Gate != null && !startOn.Gate.IsEmpty && startOn.Gate.Key == gateSetting.Key;
        }

        protected override string ValidateOnConfigurationChange()
        {
            if (StartOn == null || (StartOn.Gate == null && StartOn.Channel == null) || (StartOn.Channel != null && StartOn.Channel.IsEmpty) || (StartOn.Gate != null && StartOn.Gate.IsEmpty))
            {
                return Resources.StartOnChannelMandatory;
            }

            if (MicrophoneChannel1 == null || MicrophoneChannel1.IsEmpty)
            {
                return Resources.MicrophoneChannelMandatory;
            }

            return base.ValidateOnConfigurationChange();
        }
    }
}
