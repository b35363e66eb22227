using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.TxPHTest.Properties;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// Settings for the Tx PH test. Field names and [DataMember] members stay fixed so saved
    /// settings from earlier runs still deserialise; renaming a field drops its stored value and
    /// falls back to the default.
    /// </summary>
    [DataContract]
    public class TxPHTestSettings : SettingsBase
    {
        /// <summary>
        /// The minimum load time. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? minimumLoadTime = 10;

        /// <summary>
        /// The minimum dump time. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? minimumDumpTime = 0.5f;

        /// <summary>
        /// The moving average interval in seconds. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private int movingAverageIntervalInSeconds = 60;

        /// <summary>
        /// The minimum load speed. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? minimumLoadSpeed = 5;

        /// <summary>
        /// The minimum dump speed. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? minimumDumpSpeed = 0;

        /// <summary>
        /// The average of the Tx PH value. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? averageOverInHours = 4;

        /// <summary>
        /// Include the table of cycles. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private bool includeTableOfCycles;

        /// <summary>
        /// The day shift start time. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private DateTime? dayShiftStartTime;

        /// <summary>
        /// The night shift start time. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private DateTime? nightShiftStartTime;

        /// <summary>
        /// The michelin correction. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private bool michelinCorrection = true;

        /// <summary>
        /// Show cycle values in the report. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private bool showCycleInReport;

        /// <summary>
        /// The day shift maximum temperature. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? dayShiftMaxTemp;

        /// <summary>
        /// The night shift maximum temperature. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member class cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private double? nightShiftMaxTemp;

        /// <summary>
        /// The log to CSV. This data member is mapped to the old version settings class XML file to recover settings. The name of the data member cannot be 
        /// changed because the serialiser uses these to restore settings between plugin versioned application executions.
        /// </summary>
        [DataMember]
        private bool logCsv;

        /// <summary>
        /// Region keys are shared with AreasToBeCaptured and used to look up the captured areas, so
        /// the strings must stay stable.
        /// </summary>
        internal const string DumpRegionKey = "Dump";

        internal const string LoadRegionKey = "Load";

        /// <summary>
        ///     All defined regions which are not named
        /// </summary>
        internal const string BreakRegionKey = "Break";

        /// <summary>
        /// Performs construction after the serialiser has constructed a object.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            // Initialise runs after deserialisation, where field initialisers are not applied, so
            // nulls from older or incomplete settings files get their defaults here.
            if (!this.averageOverInHours.HasValue)
            {
                this.averageOverInHours = 4;
            }

            if (!this.dayShiftStartTime.HasValue)
            {
                // Only the time of day matters downstream. DayShiftStartTimeInSeconds reads just
                // the hour, minute and second, so the date part of DateTime.Today is ignored.
                this.dayShiftStartTime = DateTime.Today.Add(new TimeSpan(7, 0, 0));
            }

            if (!this.nightShiftStartTime.HasValue)
            {
                this.nightShiftStartTime = DateTime.Today.Add(new TimeSpan(19, 0, 0));
            }

            if (!this.dayShiftMaxTemp.HasValue)
            {
                this.dayShiftMaxTemp = 38;
            }

            if (!this.nightShiftMaxTemp.HasValue)
            {
                this.nightShiftMaxTemp = 38;
            }

            // A zero interval would make the divisibility check in ValidateOnConfigurationChange
            // take a modulo by zero, so zero is replaced with the 60 s default.
            if (this.movingAverageIntervalInSeconds == 0)
            {
                this.movingAverageIntervalInSeconds = 60;
            }
        }

        /// <summary>
        /// Gets or sets the minimum load time.
        /// </summary>
        /// <value>
        /// The minimum load time.
        /// </value>
        public double? MinimumLoadTime
        {
            get => this.minimumLoadTime;
            set
            {
                // PropertyChanged is raised only on a real change, which also covers a change to
                // or from null.
                if (this.minimumLoadTime != value)
                {
                    this.minimumLoadTime = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum dump time.
        /// </summary>
        /// <value>
        /// The minimum dump time.
        /// </value>
        public double? MinimumDumpTime
        {
            get => this.minimumDumpTime;
            set
            {
                if (this.minimumDumpTime != value)
                {
                    this.minimumDumpTime = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the moving average interval in seconds.
        /// </summary>
        public int MovingAverageIntervalInSeconds
        {
            get => this.movingAverageIntervalInSeconds;
            set
            {
                if (this.movingAverageIntervalInSeconds != value)
                {
                    this.movingAverageIntervalInSeconds = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum load speed.
        /// </summary>
        /// <value>
        /// The minimum load speed.
        /// </value>
        public double? MinimumLoadSpeed
        {
            get => this.minimumLoadSpeed;
            set
            {
                if (this.minimumLoadSpeed != value)
                {
                    this.minimumLoadSpeed = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum dump speed.
        /// </summary>
        /// <value>
        /// The minimum dump speed.
        /// </value>
        public double? MinimumDumpSpeed
        {
            get => this.minimumDumpSpeed;
            set
            {
                if (this.minimumDumpSpeed != value)
                {
                    this.minimumDumpSpeed = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the average over in hours.
        /// </summary>
        public double? AverageOverInHours
        {
            get => this.averageOverInHours;
            set
            {
                if (this.averageOverInHours != value)
                {
                    this.averageOverInHours = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the averageOverInSeconds.
        /// </summary>
        internal uint AverageOverInSeconds => this.averageOverInHours.HasValue ? (uint)(this.averageOverInHours.Value * 60 * 60) : 14400;

        /// <summary>
        /// Gets or sets a value indicating whether to include table of cycles or not.
        /// </summary>
        public bool IncludeTableOfCycles
        {
            get => this.includeTableOfCycles;
            set
            {
                // Returning early on no change avoids raising PropertyChanged for a value that did
                // not change.
                if (value == this.includeTableOfCycles)
                {
                    return;
                }

                this.includeTableOfCycles = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets then day shift start time.
        /// </summary>
        public DateTime? DayShiftStartTime
        {
            get => this.dayShiftStartTime;
            set
            {
                if (this.dayShiftStartTime != value)
                {
                    this.dayShiftStartTime = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets then night shift start time.
        /// </summary>
        public DateTime? NightShiftStartTime
        {
            get => this.nightShiftStartTime;
            set
            {
                if (this.nightShiftStartTime != value)
                {
                    this.nightShiftStartTime = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Michelin correction should be applied.
        /// </summary>
        /// <value>
        ///   <c>true</c> if applied; otherwise, <c>false</c>.
        /// </value>
        [NoRescan]
        public bool MichelinCorrection
        {
            get => this.michelinCorrection;
            set
            {
                if (this.michelinCorrection != value)
                {
                    this.michelinCorrection = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include inbetween cycle values (ex. speed of cycle).
        /// </summary>
        [NoRescan]
        public bool ShowCycleInReport
        {
            get => this.showCycleInReport;
            set
            {
                if (this.showCycleInReport != value)
                {
                    this.showCycleInReport = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the day shift maximum temp.
        /// </summary>
        /// <value>
        /// The day shift maximum temp.
        /// </value>
        public double? DayShiftMaxTemp
        {
            get => this.dayShiftMaxTemp;
            set
            {
                if (this.dayShiftMaxTemp != value)
                {
                    this.dayShiftMaxTemp = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the night shift maximum temp.
        /// </summary>
        /// <value>
        /// The night shift maximum temp.
        /// </value>
        public double? NightShiftMaxTemp
        {
            get => this.nightShiftMaxTemp;
            set
            {
                if (this.nightShiftMaxTemp != value)
                {
                    this.nightShiftMaxTemp = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether log to CSV.
        /// </summary>
        /// <value>
        /// <c>true</c> if log to CSV; otherwise, <c>false</c>.
        /// </value>
        public bool LogCsv
        {
            get => this.logCsv;
            set
            {
                if (this.logCsv != value)
                {
                    this.logCsv = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the day shift start time in seconds.
        /// </summary>
        /// <value>
        /// The day shift start time in seconds.
        /// </value>
        internal int? DayShiftStartTimeInSeconds
        {
            get
            {
                if (this.dayShiftStartTime.HasValue)
                {
                    // Seconds since midnight. Example: 07:00:00 gives 25200, and 19:30:15 gives
                    // 70215. The result is null while the start time is unset.
                    return (this.dayShiftStartTime.Value.Hour * 60 * 60) + (this.dayShiftStartTime.Value.Minute * 60) + (this.dayShiftStartTime.Value.Second);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the night shift start time in seconds.
        /// </summary>
        /// <value>
        /// The night shift start time in seconds.
        /// </value>
        internal int? NightShiftStartTimeInSeconds
        {
            get
            {
                if (this.nightShiftStartTime.HasValue)
                {
                    // Same conversion as the day shift. Example: 19:00:00 gives 68400.
                    return (this.nightShiftStartTime.Value.Hour * 60 * 60) + (this.nightShiftStartTime.Value.Minute * 60) + (this.nightShiftStartTime.Value.Second);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the heading with parameters.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters => null;

        /// <summary>
        /// Gets the areas to be captured.
        /// </summary>
        protected override IEnumerable<AreaCategoryInfo> AreasToBeCaptured
        {
            get
            {
                // Only the dump and load areas are captured, each drawn as a polyline.
                yield return new AreaCategoryInfo(DumpRegionKey, Resources.DumpAreaRegionCategory, Colors.DarkRed, GeometryType.Polyline);
                yield return new AreaCategoryInfo(LoadRegionKey, Resources.LoadAreaRegionCategory, Colors.DarkGreen, GeometryType.Polyline);
            }
        }

        /// <summary>
        /// Validates that the on configuration parameters are valid. If not returns an error description, otherwise null.
        /// </summary>
        protected override string ValidateOnConfigurationChange()
        {
            // The averaging window must hold at least one moving-average interval. Example: 0.01 h
            // is 36 s, which is less than a 60 s interval, so it fails.
            if (this.averageOverInHours.HasValue && (this.averageOverInHours.Value * 60 * 60) < this.movingAverageIntervalInSeconds)
            {
                return string.Format(Resources.AverageOverValidation , this.movingAverageIntervalInSeconds);
            }

            // The window must be a whole number of moving-average intervals. Example: 4 h is 14400
            // s, and 14400 % 60 == 0 passes, while 1.01 h is 3636 s, which leaves 36 and fails. A
            // fractional hour count gives a double remainder, so any non-integer product also
            // fails.
            if (this.averageOverInHours.HasValue && (this.averageOverInHours.Value * 60 * 60 % this.movingAverageIntervalInSeconds) != 0)
            {
                return string.Format(Resources.AverageOverValidationDivisible, this.movingAverageIntervalInSeconds);
            }

            // These nullable fields can be cleared from the UI, and the checks that follow assume
            // each has a value. The two range checks above run first, so a range message can come
            // back before this one.
            if (!this.minimumDumpSpeed.HasValue || !this.MinimumLoadSpeed.HasValue || !this.averageOverInHours.HasValue ||
                !this.dayShiftMaxTemp.HasValue || !this.dayShiftStartTime.HasValue || !this.nightShiftMaxTemp.HasValue || !this.nightShiftStartTime.HasValue)
            {
                return PluginBase.Properties.Resources.ValidationEmptyMandatoryFields;
            }

            return null;
        }
    }
}
