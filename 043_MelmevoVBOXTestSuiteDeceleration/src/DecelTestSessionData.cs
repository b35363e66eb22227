/*
 * Holds the free-text and numeric session details entered for a deceleration test, such as track,
 * facility, driver, vehicle, weather, temperature and wind speed. MainReportData later reads these
 * details into the report. Each property stores to a private field and raises a change
 * notification only when the value differs. Every one of the nine properties carries the same
 * SessionData(false) marking.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class DecelTestSessionData : SessionDataBase 
    {        
        #region Constructors

        public DecelTestSessionData() : base()
        {
        }

        #endregion Constructors

        #region Private Fields

        /// <summary>
        /// Every field starts as null, so details that are never entered stay null rather than
        /// empty; MainReportData returns the strings unchanged and turns a null number into an
        /// empty string.
        /// </summary>
        private string testTrack = default(string);
        private string testFacility = default(string);
        private string comments = default(string);
        private string driverName = default(string);
        private string vehicleNumber = default(string);
        private string vehicleModel = default(string);
        private string weather = default(string);
        private double? temperature = default(double?);
        private double? windSpeed = default(double?);
        
        #endregion Private Fields

        #region Protected properties

        /// <summary>
        /// A fixed value of 3 is returned regardless of which details are filled in.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                return 3;
            }
        }

        #endregion Protected properties

        #region Public Properties

        [SessionData(false)]
        public string TestTrack
        {
            get { return this.testTrack; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // notification; changing from null to empty does notify.
                if (this.testTrack != value)
                {
                    this.testTrack = value;
                    OnPropertyChanged("TestTrack");
                }
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get { return this.testFacility; }
            set
            {
                if (this.testFacility != value)
                {
                    this.testFacility = value;
                    OnPropertyChanged("TestFacility");
                }
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get { return this.comments; }
            set
            {
                if (this.comments != value)
                {
                    this.comments = value;
                    OnPropertyChanged("Comments");
                }
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get { return this.driverName; }
            set
            {
                if (this.driverName != value)
                {
                    this.driverName = value;
                    OnPropertyChanged("DriverName");
                }
            }
        }

        [SessionData(false)]
        public string VehicleNumber
        {
            get { return this.vehicleNumber; }
            set
            {
                if (this.vehicleNumber != value)
                {
                    this.vehicleNumber = value;
                    OnPropertyChanged("VehicleNumber");
                }
            }
        }

        [SessionData(false)]
        public string VehicleModel
        {
            get { return this.vehicleModel; }
            set
            {
                if (this.vehicleModel != value)
                {
                    this.vehicleModel = value;
                    OnPropertyChanged("VehicleModel");
                }
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get { return this.weather; }
            set
            {
                if (this.weather != value)
                {
                    this.weather = value;
                    OnPropertyChanged("Weather");
                }
            }
        }

        /// <summary>
        /// Null means no temperature was entered. MainReportData casts a present value to
        /// TemperatureDegreeC and appends the temperature unit name.
        /// </summary>
        [SessionData(false)]
        public double? Temperature
        {
            get { return this.temperature; }
            set
            {
                if (this.temperature != value)
                {
                    this.temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        /// <summary>
        /// Stored as a plain double; MainReportData casts it to SpeedKilometresPerHour, so the
        /// number is read as km/h whatever units it was typed in.
        /// </summary>
        [SessionData(false)]
        public double? WindSpeed
        {
            get { return this.windSpeed; }
            set
            {
                if (this.windSpeed != value)
                {
                    this.windSpeed = value;
                    OnPropertyChanged("WindSpeed");
                }
            }
        }

        #endregion Public Properties
    }
}
