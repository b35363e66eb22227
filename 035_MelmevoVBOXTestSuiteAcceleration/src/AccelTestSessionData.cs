/*
 * Holds the details entered for an acceleration session: track, facility, comments, driver,
 * vehicle number and model, weather, temperature and wind speed. All nine properties are marked
 * [SessionData], and each calls OnPropertyChanged only when the stored value really changes,
 * comparing strings by value and nullable doubles by value and presence.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    public class AccelTestSessionData : SessionDataBase
    {
        #region Private Fields

        private string testTrack;

        private string testFacility;

        private string comments;

        private string driverName;

        private string vehicleNumber;

        private string vehicleModel;

        private string weather;

        /// <summary>
        /// Plain double with no unit attached; MainReportData casts it to TemperatureDegreeC, so
        /// the report reads it as degrees Celsius.
        /// </summary>
        private double? temperature;

        /// <summary>
        /// MainReportData casts this to SpeedKilometresPerHour in the same way.
        /// </summary>
        private double? windSpeed;

        #endregion Private Fields

        /// <summary>
        /// Overrides the base tab count with a fixed value of 3.
        /// </summary>
        protected override int? NumberOfTabs => 3;

        [SessionData]
        public string TestTrack
        {
            get
            { return testTrack; }
            set
            {
                // For strings, null and an empty string are unequal, so changing one to the other
                // still raises a notification.
                if (testTrack != value)
                {
                    testTrack = value;
                    OnPropertyChanged(nameof(TestTrack));
                }
            }
        }

        [SessionData]
        public string TestFacility
        {
            get { return testFacility; }
            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged(nameof(TestFacility));
                }
            }
        }

        [SessionData]
        public string Comments
        {
            get { return comments; }
            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }

        [SessionData]
        public string DriverName
        {
            get { return driverName; }
            set
            {
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged(nameof(DriverName));
                }
            }
        }

        [SessionData]
        public string VehicleNumber
        {
            get { return vehicleNumber; }
            set
            {
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    OnPropertyChanged(nameof(VehicleNumber));
                }
            }
        }

        [SessionData]
        public string VehicleModel
        {
            get { return vehicleModel; }
            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged(nameof(VehicleModel));
                }
            }
        }

        [SessionData]
        public string Weather
        {
            get { return weather; }
            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged(nameof(Weather));
                }
            }
        }

        [SessionData]
        public double? Temperature
        {
            get { return temperature; }
            set
            {
                // With double?, null to null or a number to the same number raises no
                // notification, while null to 0 raises one.
                if (temperature != value)
                {
                    temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        [SessionData]
        public double? WindSpeed
        {
            get { return windSpeed; }
            set
            {
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }
    }
}
