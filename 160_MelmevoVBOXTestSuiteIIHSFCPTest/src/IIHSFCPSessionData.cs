/*
 * Holds the per-session details a user records for an FCP test (vehicle, driver, tyres, track,
 * timing setting and weather) as bindable properties on SessionDataBase. Each setter stores the
 * value and calls OnPropertyChanged with the property's own name, so bindings and listeners on the
 * base class see the update. Most setters skip the call when the value is unchanged. Every
 * property carries SessionData(false), and NumberOfTabs fixes the tab count at 4.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    /// <summary>
    /// Until set, numeric fields are 0 and string fields are null, so an unfilled session shows
    /// null text and zero readings.
    /// </summary>
    public class IIHSFCPSessionData : SessionDataBase
    {
        /// <summary>
        /// Backing fields, one per public property below; being private, they change only through
        /// these setters, which keeps notifications in step with the stored values.
        /// </summary>
        private string vehicle;
        private string driver;
        private double odometer;
        private double fuelLevel;
        private string frontTyreModel;
        private string frontTyreSize;
        private double frontTyrePressure;
        private string backTyreModel;
        private string backTyreSize;
        private double backTyrePressure;
        private string testTrack;
        private string testFacility;
        private string position;
        private string fcpTimingSetting;
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidityPercentage;
        private double windSpeed;
        private string windDirection;
        private double ambientIllumination;

        [SessionData(false)]
        public string Vehicle
        {
            get { return vehicle; }
            // String != compares by value, so assigning the same text again raises nothing, while
            // null and an empty string count as different values and do raise a change.
            set
            {
                if (vehicle != value)
                {
                    vehicle = value;
                    OnPropertyChanged(nameof(Vehicle));
                }
            }
        }

        [SessionData(false)]
        public string Driver
        {
            get { return driver; }
            set
            {
                if (driver != value)
                {
                    driver = value;
                    OnPropertyChanged(nameof(Driver));
                }
            }
        }

        [SessionData(false)]
        public double Odometer
        {
            get { return odometer; }
            set
            {
                // Exact double comparison: a reading that differs only in its last bit still
                // counts as a change and raises PropertyChanged.
                if (odometer != value)
                {
                    odometer = value;
                    OnPropertyChanged(nameof(Odometer));
                }
            }
        }

        [SessionData(false)]
        public double FuelLevel
        {
            get { return fuelLevel; }
            set
            {
                if (fuelLevel != value)
                {
                    fuelLevel = value;
                    OnPropertyChanged(nameof(FuelLevel));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreModel
        {
            get { return frontTyreModel; }
            set
            {
                if (frontTyreModel != value)
                {
                    frontTyreModel = value;
                    OnPropertyChanged(nameof(FrontTyreModel));
                }
            }
        }

        [SessionData(false)]
        public string FrontTyreSize
        {
            get { return frontTyreSize; }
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
        public double FrontTyrePressure
        {
            get { return frontTyrePressure; }
            set
            {
                // Any double is accepted, including negatives; if the field holds NaN and NaN is
                // set again, NaN != NaN is true, so the notification fires again.
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged(nameof(FrontTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreModel
        {
            get { return backTyreModel; }
            set
            {
                if (backTyreModel != value)
                {
                    backTyreModel = value;
                    OnPropertyChanged(nameof(BackTyreModel));
                }
            }
        }

        [SessionData(false)]
        public string BackTyreSize
        {
            get { return backTyreSize; }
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
        public double BackTyrePressure
        {
            get { return backTyrePressure; }
            set
            {
                if (backTyrePressure != value)
                {
                    backTyrePressure = value;
                    OnPropertyChanged(nameof(BackTyrePressure));
                }
            }
        }

        [SessionData(false)]
        public string TestTrack
        {
            get { return testTrack; }
            set
            {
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

        [SessionData(false)]
        public string Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }

        /// <summary>
        /// Stored as free text; no list of allowed timing settings is checked here.
        /// </summary>
        [SessionData(false)]
        public string FCPTimingSetting
        {
            get { return fcpTimingSetting; }
            set
            {
                if (fcpTimingSetting != value)
                {
                    fcpTimingSetting = value;
                    OnPropertyChanged(nameof(FCPTimingSetting));
                }
            }
        }

        [SessionData(false)]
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

        [SessionData(false)]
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

        [SessionData(false)]
        public double Temperature
        {
            get { return temperature; }
            // Unlike most setters here, this one has no equality check, so assigning 20 over an
            // existing 20 still raises PropertyChanged for Temperature.
            set
            {
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }

        [SessionData(false)]
        public double TrackTemperature
        {
            get { return trackTemperature; }
            // Same as Temperature: every assignment raises a notification, changed or not.
            set
            {
                trackTemperature = value;
                OnPropertyChanged(nameof(TrackTemperature));
            }
        }

        [SessionData(false)]
        public double HumidityPercentage
        {
            get { return humidityPercentage; }
            // Also raises on every assignment; no 0 to 100 range is enforced despite the name.
            set
            {
                humidityPercentage = value;
                OnPropertyChanged(nameof(HumidityPercentage));
            }
        }

        [SessionData(false)]
        public double WindSpeed
        {
            get { return windSpeed; }
            set
            {
                // Back to the usual pattern: a notification only when the value differs.
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }

        [SessionData(false)]
        public string WindDirection
        {
            get { return windDirection; }
            set
            {
                if (windDirection != value)
                {
                    windDirection = value;
                    OnPropertyChanged(nameof(WindDirection));
                }
            }
        }

        [SessionData(false)]
        public double AmbientIllumination
        {
            get { return ambientIllumination; }
            set
            {
                if (ambientIllumination != value)
                {
                    ambientIllumination = value;
                    OnPropertyChanged(nameof(AmbientIllumination));
                }
            }
        }

        /// <summary>
        /// Replaces the base's nullable tab count with a fixed value of 4, never null.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                return 4;
            }
        }
    }
}
