/*
 * Keeps the values entered or computed for one coastdown test session and reports whether that
 * session may be saved, run and reported. Each public property stores its value in a backing field
 * and calls OnPropertyChanged, so anything bound to the object sees edits. The frontal area,
 * rolling weight, vehicle weight and pressure fields are internal, so code in the same assembly
 * can write them directly without raising a notification. The two force lists stay with the object
 * for its whole life and are filled from outside. Validate reads the drag coefficient together
 * with the plugin's current settings.
 */
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties;

// ReSharper disable once CheckNamespace
namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// Every public property carries a SessionData attribute with a true or false flag, and most
    /// properties pass false. The only behaviour this class adds is property notification and the
    /// Validate override.
    /// </summary>
    public class CoastdownWLTPSessionData : SessionDataBase
    {
        #region Private fields

        private double ambientTemperature;

        private double aerodynamicDragCoefficient;

        private string comments;

        private string vehicleConfigNumber;

        private string licenceNumber;

        /// <summary>
        /// Assigning these internal fields directly skips OnPropertyChanged. Assign through the
        /// property when bound views must refresh.
        /// </summary>
        internal double frontalArea;

        internal double rollingWeight;

        internal double testViehicleWeight;

        internal double atmosphericPressure;

        private string frontTyreIDNumber;

        private string frontTyreSize;

        private string frontTyreManufacturer;

        private string frontTyreName;

        private string frontTyrePressure;

        private string backTyreIDNumber;

        private string backTyreSize;

        private string backTyreManufacturer;

        private string backTyreName;

        private string backTyrePressure;

        /// <summary>
        /// These are nullable so that "no value yet" (null) stays distinct from a real zero.
        /// </summary>
        private double? vehicleMassAtStart;

        private double? vehicleMassAtEnd;

        private double? cmmin;

        /// <summary>
        /// The list references are get-only and set once, so callers add to or clear the same
        /// instances rather than replacing them. Each entry pairs a category id with a force value,
        /// and nothing stops the same category id from appearing twice.
        /// </summary>
        internal List<(string categoryId, double forceVal)> AverageHighSpeedForceInN { get; } = new();

        internal List<(string categoryId, double forceVal)> AverageLowSpeedForceInN { get; } = new();

        #endregion

        /// <summary>
        /// After construction the doubles are 0, the strings and nullable doubles are null, and
        /// both force lists are empty.
        /// </summary>
        public CoastdownWLTPSessionData()
        {
        }

        #region User provided values

        #region Temperatures and Humidity



        [SessionData(false)]
        public double AmbientTemperature
        {
            get => ambientTemperature;
            set
            {
                // The guard raises a notification only when the value actually changes. The double
                // comparison is exact, so 20.0 to 20.0000001 counts as a change, and NaN never
                // equals itself, so assigning NaN always notifies.
                if (ambientTemperature != value)
                {
                    ambientTemperature = value;
                    OnPropertyChanged(nameof(AmbientTemperature));
                }
            }
        }

        #endregion

        #region Aerodynamic drag coefficient

        [SessionData(false)]
        public double AerodynamicDragCoefficient
        {
            get => aerodynamicDragCoefficient;
            set
            {
                // With the default of 0, assigning 0 raises nothing. Validate treats 0 as "not
                // entered".
                if (aerodynamicDragCoefficient != value)
                {
                    aerodynamicDragCoefficient = value;
                    OnPropertyChanged(nameof(AerodynamicDragCoefficient));
                }
            }
        }

        #endregion

        #region Test Details

        [SessionData(false)]
        public string Comments
        {
            get => comments;
            set
            {
                // String != compares the characters. Going from null to "" therefore counts as a
                // change and notifies, while assigning an equal string that is a separate instance
                // does not.
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }
        #endregion

        #region Test Vehicle Details

        [SessionData(false)]
        public string VehicleConfigNumber
        {
            get => vehicleConfigNumber;
            set
            {
                if (vehicleConfigNumber != value)
                {
                    vehicleConfigNumber = value;
                    OnPropertyChanged(nameof(VehicleConfigNumber));
                }
            }
        }

        #endregion

        #region Drivers

        [SessionData(false)]
        public string LicenceNumber
        {
            get => licenceNumber;
            set
            {
                if (licenceNumber != value)
                {
                    licenceNumber = value;
                    OnPropertyChanged(nameof(LicenceNumber));
                }
            }
        }
        #endregion

        #region Results

        #region VehicleData

        /// <summary>
        /// Unlike the guarded setters above, this setter and the next three raise OnPropertyChanged
        /// on every assignment, even when the value is unchanged.
        /// </summary>
        [SessionData(false)]
        public double FrontalArea
        {
            get => frontalArea;
            set
            {
                frontalArea = value;
                OnPropertyChanged(nameof(FrontalArea));
            }
        }

        /// <summary>
        /// This flag is true, where the setters above use false. The mass properties further down
        /// are also true.
        /// </summary>
        [SessionData(true)]
        public double RollingWeight
        {
            get => rollingWeight;
            set
            {
                rollingWeight = value;
                OnPropertyChanged(nameof(RollingWeight));
            }
        }

        [SessionData(false)]
        public double TestViehicleWeight
        {
            get => testViehicleWeight;
            set
            {
                testViehicleWeight = value;
                OnPropertyChanged(nameof(TestViehicleWeight));
            }
        }

        [SessionData(false)]
        public double AtmosphericPressure
        {
            get => atmosphericPressure;
            set
            {
                atmosphericPressure = value;
                OnPropertyChanged(nameof(AtmosphericPressure));
            }
        }

        [SessionData(false)]
        public string FrontTyreIDNumber
        {
            get => frontTyreIDNumber;
            set
            {
                if (frontTyreIDNumber != value)
                {
                    frontTyreIDNumber = value;
                    OnPropertyChanged(nameof(FrontTyreIDNumber));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreSize
        {
            get => frontTyreSize;
            set
            {
                if (frontTyreSize != value)
                {
                    frontTyreSize = value;
                    OnPropertyChanged(nameof(FrontTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreManufacturer
        {
            get => frontTyreManufacturer;
            set
            {
                if (frontTyreManufacturer != value)
                {
                    frontTyreManufacturer = value;
                    OnPropertyChanged(nameof(FrontTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreName
        {
            get => frontTyreName;
            set
            {
                if (frontTyreName != value)
                {
                    frontTyreName = value;
                    OnPropertyChanged(nameof(FrontTyreName));
                }
            }
        }


        [SessionData(false)]
        public string FrontTyrePressure
        {
            get => frontTyrePressure;
            set
            {
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged(nameof(FrontTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreIDNumber
        {
            get => backTyreIDNumber;
            set
            {
                if (backTyreIDNumber != value)
                {
                    backTyreIDNumber = value;
                    OnPropertyChanged(nameof(BackTyreIDNumber));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreSize
        {
            get => backTyreSize;
            set
            {
                if (backTyreSize != value)
                {
                    backTyreSize = value;
                    OnPropertyChanged(nameof(BackTyreSize));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreManufacturer
        {
            get => backTyreManufacturer;
            set
            {
                if (backTyreManufacturer != value)
                {
                    backTyreManufacturer = value;
                    OnPropertyChanged(nameof(BackTyreManufacturer));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreName
        {
            get => backTyreName;
            set
            {
                if (backTyreName != value)
                {
                    backTyreName = value;
                    OnPropertyChanged(nameof(BackTyreName));
                }
            }
        }

        [SessionData(false)]
        public string BackTyrePressure
        {
            get => backTyrePressure;
            set
            {
                if (backTyrePressure != value)
                {
                    backTyrePressure = value;
                    OnPropertyChanged(nameof(BackTyrePressure));
                }
            }
        }

        [SessionData(true)]
        public double? VehicleMassAtStart
        {
            get => vehicleMassAtStart;
            set
            {
                // Nullable comparison is lifted: null to 0 counts as a change, null to null does
                // not, and 1500 to 1500 does not.
                if (vehicleMassAtStart != value)
                {
                    vehicleMassAtStart = value;
                    OnPropertyChanged(nameof(VehicleMassAtStart));
                }
            }
        }

        [SessionData(true)]
        public double? VehicleMassAtEnd
        {
            get => vehicleMassAtEnd;
            set
            {
                if (vehicleMassAtEnd != value)
                {
                    vehicleMassAtEnd = value;
                    OnPropertyChanged(nameof(VehicleMassAtEnd));
                }
            }
        }

        /// <summary>
        /// CMmin follows the same nullable pattern as the two mass properties, with null until a
        /// value is set.
        /// </summary>
        [SessionData(true)]
        public double? CMmin
        {
            get => cmmin;
            set
            {
                if (cmmin != value)
                {
                    cmmin = value;
                    OnPropertyChanged(nameof(CMmin));
                }
            }
        }

        #endregion

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns a message for the user, or null when there is nothing to report, and uses the
        /// three out flags to control saving, running the test and running the report. The settings
        /// parameter is not read; the settings come from PluginVM.MySetting instead.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            // The && short-circuits, so the settings cast runs only when the coefficient is
            // exactly 0. In that case PluginVM.MySetting must be a CoastDownWLTPSettings or the
            // cast throws. Example: coefficient 0.3 skips the cast and returns (true, true, true,
            // null). Coefficient 0 with ConstrainedAnalysis false also ends at the success path.
            if (AerodynamicDragCoefficient == 0 && ((CoastDownWLTPSettings)PluginVM.MySetting).ConstrainedAnalysis)
            {
                // A missing coefficient still lets the session be saved and the test be run, but
                // it blocks the report until a non-zero coefficient is entered.
                allowToSave = true;
                isValidForTestToRun = true;
                isValidForReportToRun = false;
                // The message comes from the resource file, so its text can change without
                // changing this logic.
                return Resources.DragCoEfficientMandatoryMessage;
            }
            // All three flags must be assigned on every path because they are out parameters. Here
            // every one is true, and null signals that no message is needed.
            allowToSave = true;
            isValidForTestToRun = true;
            isValidForReportToRun = true;
            return null;
        }

        #endregion
    }
}
