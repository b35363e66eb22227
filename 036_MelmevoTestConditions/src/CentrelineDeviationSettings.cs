namespace Melmevo.TestConditions
{
    /// <summary>
    /// Defaults: a 2 second full period, a 0.2 warning threshold and a 0.5 maximum at the end of
    /// the full period.
    /// </summary>
    public partial class CentrelineDeviationSettings : ICentrelineDeviationSettings
    {
        #region Fields

        private double fullPeriodDurationSeconds = 2;
        private double stdDevThresholdWarning = 0.2;
        private double fullPeriodStdDevMax = 0.5;

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="CentrelineDeviationSettings"/> class from being created.
        /// </summary>
        private CentrelineDeviationSettings()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an instance of <see cref="ICentrelineDeviationSettings"/>.
        /// </summary>
        public static ICalibrationSettings Instance => instance;

        /// <summary>
        /// Gets or sets the time in seconds to record the full period for.
        /// </summary>
        public virtual double FullPeriodDurationSeconds
        {
            get
            {
                return fullPeriodDurationSeconds;
            }

            set
            {
                fullPeriodDurationSeconds = value;
            }
        }

        /// <summary>
        /// Gets or sets the Centreline Deviation threshold for which to display a status of warning
        /// </summary>
        public virtual double StdDevThresholdWarning
        {
            get
            {
                return stdDevThresholdWarning;
            }

            set
            {
                stdDevThresholdWarning = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum Centreline Deviation allowed when <see cref="FullPeriodDurationSeconds"/> have passed.
        /// </summary>
        public virtual double FullPeriodStdDevMax
        {
            get
            {
                return fullPeriodStdDevMax;
            }

            set
            {
                fullPeriodStdDevMax = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Declared after its members; as a static initialiser it still runs before Instance is
        /// first read.
        /// </summary>
        private static ICalibrationSettings instance = new CentrelineDeviationSettings();

        #endregion
    }

    /// <summary>
    /// Corrected distance settings
    /// </summary>
    public partial class CorrectedDistanceSettings : ICorrectedDistanceSettings
    {
        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="CorrectedDistanceSettings"/> class from being created.
        /// </summary>
        private CorrectedDistanceSettings()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an instance of <see cref="ICorrectedDistanceSettings"/>.
        /// </summary>
        public static ICalibrationSettings Instance => instance;

        /// <summary>
        /// The default start speed is 100 in the user's speed units.
        /// </summary>
        private double sserCorrectedStartSpeedUserUnits = 100;

        /// <summary>
        /// By default distance is corrected to the nearest ten user units.
        /// </summary>
        private CorrectedDistanceType correctDistanceTo = CorrectedDistanceType.NearestTenUserUnits;

        public virtual double UserCorrectedStartSpeedUserUnits
        {
            get
            {
                return sserCorrectedStartSpeedUserUnits;
            }

            set
            {
                sserCorrectedStartSpeedUserUnits = value;
            }
        }

        public virtual CorrectedDistanceType CorrectDistanceTo
        {
            get
            {
                return correctDistanceTo;
            }

            set
            {
                correctDistanceTo = value;
            }
        }

        #endregion

        #region Fields

        private static ICalibrationSettings instance = new CorrectedDistanceSettings();

        #endregion
    }
}
