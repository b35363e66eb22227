using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// The corner analysis settings: how a corner is found between the gates (heading change at its
    /// start and end, the change it needs, the reset distance and speed), the smoothing of the radius
    /// of turn and lateral acceleration channels, the limits each run is checked against (speed,
    /// lateral acceleration, the user's acceleration limits), the site's superelevation with its
    /// speed/radius table and the unbanked tyre limits, which speeds the results show, and the runs
    /// a report needs.
    /// </summary>
    [DataContract]
    public class MiningCornerAnalysisSettings : SettingsBase
    {
        [DataMember]
        private double startOfCornerDeviation = 5.0d;
        [DataMember]
        private double minimumChangeOfHeading = 45.0d;
        [DataMember]
        private double resetDistance = 200.0d;
        [DataMember]
        private double resetSpeed = 5.0d;
        [DataMember]
        private int radiusOfTurnSmoothingLevel = 1;
        [DataMember]
        private int lateralAccelerationSmoothingLevel = 1;
        [DataMember]
        private double maximumSpeed = 40.0d;
        [DataMember]
        private double maximumLateralAcceleration = 0.3d;
        [DataMember]
        private double maximumSiteSuperelevation;
        [DataMember]
        private int minimumRunsForReporting = 2;
        [DataMember]
        private BankedUnbankedBehaviour displayBankedUnbanked = BankedUnbankedBehaviour.DisplayBothSpeeds;
        [DataMember]
        private ObservableCollection<AccelerationLimit> accelerationLimits = new ObservableCollection<AccelerationLimit>();
        [DataMember]
        private ObservableCollection<TyreInfo> tyreInfos = new ObservableCollection<TyreInfo>();
        [DataMember]
        private List<SpeedRadiusEntry> speedRadiusEntries = new List<SpeedRadiusEntry>();

        /// <summary>The heading change (degrees) from the gate heading that marks the start and the end of a corner.</summary>
        public double StartOfCornerDeviation
        {
            get => startOfCornerDeviation;
            set { startOfCornerDeviation = value; OnPropertyChanged(nameof(StartOfCornerDeviation)); }
        }

        /// <summary>The heading change (degrees) a run needs between the gates to count as a corner.</summary>
        public double MinimumChangeOfHeading
        {
            get => minimumChangeOfHeading;
            set { minimumChangeOfHeading = value; OnPropertyChanged(nameof(MinimumChangeOfHeading)); }
        }

        /// <summary>The largest distance (metres) between the gates; a run reset beyond it.</summary>
        public double ResetDistance
        {
            get => resetDistance;
            set { resetDistance = value; OnPropertyChanged(nameof(ResetDistance)); }
        }

        /// <summary>The speed a run has to keep above.</summary>
        public double ResetSpeed
        {
            get => resetSpeed;
            set { resetSpeed = value; OnPropertyChanged(nameof(ResetSpeed)); }
        }

        public int RadiusOfTurnSmoothingLevel
        {
            get => radiusOfTurnSmoothingLevel;
            set { radiusOfTurnSmoothingLevel = value; OnPropertyChanged(nameof(RadiusOfTurnSmoothingLevel)); }
        }

        public int LateralAccelerationSmoothingLevel
        {
            get => lateralAccelerationSmoothingLevel;
            set { lateralAccelerationSmoothingLevel = value; OnPropertyChanged(nameof(LateralAccelerationSmoothingLevel)); }
        }

        /// <summary>The speed limit each run's speeds are checked against.</summary>
        public double MaximumSpeed
        {
            get => maximumSpeed;
            set { maximumSpeed = value; OnPropertyChanged(nameof(MaximumSpeed)); }
        }

        /// <summary>The lateral acceleration limit (g) each run's peak is checked against.</summary>
        public double MaximumLateralAcceleration
        {
            get => maximumLateralAcceleration;
            set { maximumLateralAcceleration = value; OnPropertyChanged(nameof(MaximumLateralAcceleration)); }
        }

        /// <summary>The superelevation (percent) of the site's corners, from which the banked speed limit is worked out.</summary>
        public double MaximumSiteSuperelevation
        {
            get => maximumSiteSuperelevation;
            set { maximumSiteSuperelevation = value; OnPropertyChanged(nameof(MaximumSiteSuperelevation)); }
        }

        /// <summary>The runs a corner needs before the report gives its figures.</summary>
        public int MinimumRunsForReporting
        {
            get => minimumRunsForReporting;
            set { minimumRunsForReporting = value; OnPropertyChanged(nameof(MinimumRunsForReporting)); }
        }

        /// <summary>Which of the banked and unbanked speed limits the results show.</summary>
        public BankedUnbankedBehaviour DisplayBankedUnbanked
        {
            get => displayBankedUnbanked;
            set { displayBankedUnbanked = value; OnPropertyChanged(nameof(DisplayBankedUnbanked)); }
        }

        /// <summary>The user's acceleration limits; each gives a column of the samples above it.</summary>
        public ObservableCollection<AccelerationLimit> AccelerationLimits => accelerationLimits ??= new ObservableCollection<AccelerationLimit>();

        /// <summary>The unbanked corners' limits: the largest speed for each radius of turn.</summary>
        public ObservableCollection<TyreInfo> TyreInfos => tyreInfos ??= new ObservableCollection<TyreInfo>();

        /// <summary>The site's superelevation table by speed and radius.</summary>
        public List<SpeedRadiusEntry> SpeedRadiusEntries
        {
            get => speedRadiusEntries ??= new List<SpeedRadiusEntry>();
            set { speedRadiusEntries = value; OnPropertyChanged(nameof(SpeedRadiusEntries)); }
        }

        protected override HeadingTitle HeadingWithParameters => null;

        /// <summary>The corner's gates: any of them starts and ends a run.</summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                yield return new GateInfo("Gate", Resources.Settings_Gate, true, Colors.Green, true, GateInfo.GateType.NormalLine);
            }
        }
    }
}
