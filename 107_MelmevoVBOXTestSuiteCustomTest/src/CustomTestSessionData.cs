/*
 * Holds nine descriptive fields for one test session (track, facility, comments, driver, vehicle
 * number and model, weather, temperature and wind speed). Each is exposed as a property tagged
 * SessionData(false) that stores the new value and raises OnPropertyChanged only when the value
 * differs from the current one. CustomTestService passes a list of these objects to the report
 * header it builds, alongside the plugin's settings.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    public class CustomTestSessionData : SessionDataBase
    {
        private string testTrack;
        private string testFacility;
        private string comments;
        private string driverName;
        private string vehicleNumber;
        private string vehicleModel;
        private string weather;
        private double? temperature;
        private double? windSpeed;

        public CustomTestSessionData()
        {
        }

        /// <summary>
        /// Fixes the tab count at 3 instead of leaving it null.
        /// </summary>
        protected override int? NumberOfTabs => 3;

        [SessionData(false)]
        public string TestTrack
        {
            get => testTrack;

            set
            {
                // String inequality compares content, so assigning an equal string, or null over
                // null, raises no change notification.
                if (testTrack != value)
                {
                    testTrack = value;
                    OnPropertyChanged(nameof(TestTrack));
                }
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get => testFacility;

            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged(nameof(TestFacility));
                }
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get => comments;

            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get => driverName;

            set
            {
                // The same guard as the other setters: reassigning the same driver name leaves
                // listeners undisturbed.
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged(nameof(DriverName));
                }
            }
        }

        [SessionData(false)]
        public string VehicleNumber
        {
            get => vehicleNumber;

            set
            {
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    OnPropertyChanged(nameof(VehicleNumber));
                }
            }
        }

        [SessionData(false)]
        public string VehicleModel
        {
            get => vehicleModel;

            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged(nameof(VehicleModel));
                }
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get => weather;

            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged(nameof(Weather));
                }
            }
        }

        [SessionData(false)]
        public double? Temperature
        {
            get => temperature;

            set
            {
                // Lifted nullable comparison: null to null counts as equal, and null to a number
                // counts as a change. NaN never equals itself, so assigning NaN over NaN raises a
                // notification each time.
                if (temperature != value)
                {
                    temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        [SessionData(false)]
        public double? WindSpeed
        {
            get => windSpeed;

            set
            {
                // Wind speed follows the same nullable rule as temperature: clearing it to null
                // from a number raises one notification.
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }
    }
}
