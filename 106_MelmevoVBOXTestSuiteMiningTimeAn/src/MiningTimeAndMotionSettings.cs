using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// Only members marked DataMember are serialized, so a new setting must mark its backing field
    /// as well as expose a property.
    /// </summary>
    [DataContract]
    public class MiningTimeAndMotionSettings : SettingsBase
    {
        #region Fields
        /// <summary>
        /// Gets the MinimumDumpTime
        /// </summary>
        [DataMember]
        private double? minimumDumpTime = 0.5;
        /// <summary>
        /// Gets the MinimumDumpTime
        /// </summary>
        public double? MinimumDumpTime
        {
            get => minimumDumpTime;
            set
            {
                // Returning on an equal value stops PropertyChanged from firing when a binding
                // writes back the same value. Null compared with null counts as equal.
                if (value == minimumDumpTime)
                {
                    return;
                }

                minimumDumpTime = value;
                OnPropertyChanged();
            }
        }

        //01.Load Time 00:00:20
        /// <summary>
        /// Gets the MinimumLoadTime
        /// </summary>
        [DataMember]
        private double? minimumLoadTime = 20;
        /// <summary>
        /// Gets the MinimumLoadTime
        /// </summary>
        public double? MinimumLoadTime
        {
            get => minimumLoadTime;
            set
            {
                if (value == minimumLoadTime)
                {
                    return;
                }

                minimumLoadTime = value;
                OnPropertyChanged();
            }
        }

        //02.Dump Speed 00:00.0
        /// <summary>
        /// Gets the MinimumDumpSpeed
        /// </summary>
        [DataMember]
        private double? minimumDumpSpeed = 0;
        /// <summary>
        /// Gets the MinimumDumpSpeed
        /// </summary>
        public double? MinimumDumpSpeed
        {
            get => minimumDumpSpeed;
            set
            {
                if (value == minimumDumpSpeed)
                {
                    return;
                }

                minimumDumpSpeed = value;
                OnPropertyChanged();
            }
        }

        //03.Load Speed 00:05.0
        /// <summary>
        /// Gets the MinimumLoadSpeed
        /// </summary>
        [DataMember]
        private double? minimumLoadSpeed = 5;
        /// <summary>
        /// Gets the Minimum Load Speed
        /// </summary>
        public double? MinimumLoadSpeed
        {
            get => minimumLoadSpeed;
            set
            {
                if (value == minimumLoadSpeed)
                {
                    return;
                }

                minimumLoadSpeed = value;
                OnPropertyChanged();
            }
        }

        //04.Load Approach Speed 00:08.0
        /// <summary>
        /// Gets the Load Area Approach Speed
        /// </summary>
        [DataMember]
        private double? loadAreaApproachSpeed = 8;
        /// <summary>
        /// Gets the Load Area Approach Speed
        /// </summary>
        public double? LoadAreaApproachSpeed
        {
            get => loadAreaApproachSpeed;
            set
            {
                if (value == loadAreaApproachSpeed)
                {
                    return;
                }

                loadAreaApproachSpeed = value;
                OnPropertyChanged();
            }
        }

        //05. Speed Limits
        [DataMember]
        private ObservableCollection<SpeedInfo> speedLimits;

        /// <summary>
        /// This is a collections of Speed Limits which will go as columns in to the Results Table on Primary Display Screen.
        /// </summary>
        public ObservableCollection<SpeedInfo> SpeedLimits => speedLimits;

        //06. Report Standard Deviation Settings 
        /// <summary>
        /// Gets the ReportStandardDeviation
        /// </summary>
        [DataMember] 
        private double? reportStandardDeviation = 1;
        /// <summary>
        /// Gets the Report Standard Deviation Settings.
        /// </summary>
        public double? ReportStandardDeviation
        {
            get => reportStandardDeviation;
            set
            {
                if (value == reportStandardDeviation)
                {
                    return;
                }

                reportStandardDeviation = value;
                OnPropertyChanged();
            }
        }

        //07. Report Minimum Group Size
        /// <summary>
        /// Gets the MinimumReportGroupSize
        /// </summary>
        [DataMember] 
        private double? minimumReportGroupSize = 2;
        /// <summary>
        /// Gets Report Minimum Group Size
        /// </summary>
        public double? MinimumReportGroupSize
        {
            get => minimumReportGroupSize;
            set
            {
                if (value == minimumReportGroupSize)
                {
                    return;
                }

                minimumReportGroupSize = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Initialise additional properties to have default values so that they can be used immediately when running a test.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            // The defaults are created only when nothing was deserialized, so a saved list of
            // limits, even an empty one, is kept and not replaced.
            if (speedLimits == null)
            {
                speedLimits = new ObservableCollection<SpeedInfo>
                {
                    new SpeedInfo(50),
                    new SpeedInfo(40),
                    new SpeedInfo(30),
                    new SpeedInfo(20)
                };
            }
        }

        /// <summary>
        /// The constructor adds nothing, so the default values come from the field initialisers and
        /// from Initialise in the base setup.
        /// </summary>
        public MiningTimeAndMotionSettings()
        {
        }

        /// <summary>
        /// Mandatory on Mining Time and Motion Plugin
        /// </summary>
        protected override IEnumerable<AreaCategoryInfo> AreasToBeCaptured
        {
            get
            {
                yield return new AreaCategoryInfo(DumpRegionKey, Properties.Resources.Settings_DumpAreaCategory, Colors.DarkRed, GeometryType.Default, true);
                yield return new AreaCategoryInfo(LoadRegionKey, Properties.Resources.Settings_LoadAreaCategory, Colors.DarkGreen, GeometryType.Default, true);
            }
        }

        /// <summary>
        /// Gets the Heading with Parameters property to hide the Test Parameters Tab
        /// </summary>
        protected override HeadingTitle HeadingWithParameters => null;

        #endregion

        #region Constants

        /// <summary>
        /// Gets the region key for the Break Area.
        /// </summary>
        public const string BreakRegionKey = "Break";

        /// <summary>
        /// Gets the region key for the Load Area.
        /// </summary>
        public const string LoadRegionKey = "Load";

        /// <summary>
        /// Gets the region key for the Dump Area.
        /// </summary>
        public const string DumpRegionKey = "Dump";

        #endregion

    }
}
