using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.CoastdownUSTest.Properties;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// A C# implementation of the VbSessionData class
    /// </summary>
    public class CoastdownSessionData : SessionDataBase
    {
        /// <summary>
        /// Tyre pressures are kept as free text, so no numeric check or unit conversion applies to
        /// them.
        /// </summary>
        private double ambientTemperature;
        private double aerodynamicDragCoefficient;
        private string comments;
        private string vehicleConfigNumber;
        private string licenceNumber;
        /// <summary>
        /// Frontal area, rolling weight and pressure fields are internal so other classes in the
        /// plugin can read or write them without raising change notification.
        /// </summary>
        internal double frontalArea;
        internal double rollingWeight;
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
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public double AmbientTemperature
        {
            get => ambientTemperature;
            // Change notification is raised only when the value really differs, so re-entering the
            // same temperature does not mark the session as changed.
            set { if (ambientTemperature != value) { ambientTemperature = value; OnPropertyChanged(nameof(AmbientTemperature)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public double AerodynamicDragCoefficient
        {
            get => aerodynamicDragCoefficient;
            set { if (aerodynamicDragCoefficient != value) { aerodynamicDragCoefficient = value; OnPropertyChanged(nameof(AerodynamicDragCoefficient)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string Comments
        {
            get => comments;
            set { if (comments != value) { comments = value; OnPropertyChanged(nameof(Comments)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string VehicleConfigNumber
        {
            get => vehicleConfigNumber;
            set { if (vehicleConfigNumber != value) { vehicleConfigNumber = value; OnPropertyChanged(nameof(VehicleConfigNumber)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string LicenceNumber
        {
            get => licenceNumber;
            set { if (licenceNumber != value) { licenceNumber = value; OnPropertyChanged(nameof(LicenceNumber)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public double FrontalArea { get => frontalArea; set { frontalArea = value; OnPropertyChanged(nameof(FrontalArea)); } }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(true)]
        public double RollingWeight { get => rollingWeight; set { rollingWeight = value; OnPropertyChanged(nameof(RollingWeight)); } }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public double AtmosphericPressure { get => atmosphericPressure; set { atmosphericPressure = value; OnPropertyChanged(nameof(AtmosphericPressure)); } }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string FrontTyreIDNumber
        {
            get => frontTyreIDNumber;
            set { if (frontTyreIDNumber != value) { frontTyreIDNumber = value; OnPropertyChanged(nameof(FrontTyreIDNumber)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string FrontTyreSize
        {
            get => frontTyreSize;
            set { if (frontTyreSize != value) { frontTyreSize = value; OnPropertyChanged(nameof(FrontTyreSize)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string FrontTyreManufacturer
        {
            get => frontTyreManufacturer;
            set { if (frontTyreManufacturer != value) { frontTyreManufacturer = value; OnPropertyChanged(nameof(FrontTyreManufacturer)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string FrontTyreName
        {
            get => frontTyreName;
            set { if (frontTyreName != value) { frontTyreName = value; OnPropertyChanged(nameof(FrontTyreName)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string FrontTyrePressure
        {
            get => frontTyrePressure;
            set { if (frontTyrePressure != value) { frontTyrePressure = value; OnPropertyChanged(nameof(FrontTyrePressure)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string BackTyreIDNumber
        {
            get => backTyreIDNumber;
            set { if (backTyreIDNumber != value) { backTyreIDNumber = value; OnPropertyChanged(nameof(BackTyreIDNumber)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string BackTyreSize
        {
            get => backTyreSize;
            set { if (backTyreSize != value) { backTyreSize = value; OnPropertyChanged(nameof(BackTyreSize)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string BackTyreManufacturer
        {
            get => backTyreManufacturer;
            set { if (backTyreManufacturer != value) { backTyreManufacturer = value; OnPropertyChanged(nameof(BackTyreManufacturer)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string BackTyreName
        {
            get => backTyreName;
            set { if (backTyreName != value) { backTyreName = value; OnPropertyChanged(nameof(BackTyreName)); } }
        }

        /// <summary>
        /// Session parameters to be stored
        /// </summary>
        [SessionData(false)]
        public string BackTyrePressure
        {
            get => backTyrePressure;
            set { if (backTyrePressure != value) { backTyrePressure = value; OnPropertyChanged(nameof(BackTyrePressure)); } }
        }

        /// <summary>
        /// Test specific validation
        /// </summary>
        /// <param name="settings">The settings to be validated</param>
        /// <param name="allowToSave">Determines of the settings can be saved</param>
        /// <param name="isValidForTestToRun">Determines if the test can be started with these settings</param>
        /// <param name="isValidForReportToRun">Determines if the report can be started with these settings</param>
        /// <returns>Validation error messages from test specific validation</returns>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            // A zero drag coefficient only blocks the report when constrained analysis is on; the
            // settings can still be saved and the test can still run, so the operator can enter
            // the coefficient later. The cast assumes the plugin's current settings are always a
            // CoastDownSettings.
            if (AerodynamicDragCoefficient == 0.00 && ((CoastDownSettings)PluginVM.MySetting).ConstrainedAnalysis)
            {
                allowToSave = true;
                isValidForTestToRun = true;
                isValidForReportToRun = false;
                return Resources.DragCoEfficientMandatoryMessage;
            }

            // Any other combination, including a zero coefficient with constrained analysis off,
            // passes every check and returns no message.
            allowToSave = true;
            isValidForTestToRun = true;
            isValidForReportToRun = true;
            return null;
        }
    }
}
