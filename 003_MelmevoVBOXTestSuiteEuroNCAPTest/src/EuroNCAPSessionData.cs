/*
 * Holds the descriptive record of one test session (site, vehicle, driver, ambient conditions and
 * tyres) as string and double fields behind public properties, each tagged SessionData(false).
 * Every setter stores its value and calls the inherited OnPropertyChanged with the property's own
 * name and false, so changes are reported one property at a time. Most setters do nothing when the
 * new value equals the old one. Temperature, TrackTemperature and HumidityPercentage store and
 * notify on every assignment. The class is abstract, and NumberOfTabs is fixed at four for every
 * subclass that does not override it again.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    using Melmevo.Core;

    /// <summary>
    /// The Session Data
    /// </summary>
    public abstract class EuroNCAPSessionData : SessionDataBase
    {
        /// <summary>
        /// Strings start as null and doubles as 0 until a setter runs; values are kept exactly as
        /// assigned, with no range or unit check, so a negative mass or a humidity above 100 is
        /// stored and reported unchanged.
        /// </summary>
        private string testTrack;
        private string testFacility;
        private string comments;
        private string vehicleModel;
        private string vehicleNumber;
        private string driverName;
        /// <summary>
        /// The double fields carry no unit of their own; whatever number the caller assigns is what
        /// the property returns and what the change notification refers to.
        /// </summary>
        private double unladenKerbMass;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidityPercentage;
        private double windSpeed;
        private string windDirection;
        private double ambientIllumination;
        private string frontTyreSize;
        private string frontTyreModel;
        private double frontTyrePressure;
        private string backTyreSize;
        private string backTyreModel;
        private double backTyrePressure;

        /// <summary>
        /// Initializes a new instance of the <see cref="EuroNCAPSessionData"/> class.
        /// </summary>
        public EuroNCAPSessionData()
        {
        }

        /// <summary>
        /// Gets or sets the Test Track.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get
            {
                return this.testTrack;
            }

            set
            {
                // C# string inequality compares by value, ordinally, so reassigning identical text
                // does nothing. Null and an empty string count as different, so moving between
                // them stores the value and raises the event.
                if (this.testTrack != value)
                {
                    this.testTrack = value;
                    // The property name is passed as a literal that nothing checks against the
                    // property itself, so renaming the property without editing this string leaves
                    // the notification carrying the old name.
                    this.OnPropertyChanged("TestTrack", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Test Facility.
        /// </summary>
        [SessionData(false)]
        public string TestFacility
        {
            get
            {
                return this.testFacility;
            }

            set
            {
                if (this.testFacility != value)
                {
                    this.testFacility = value;
                    this.OnPropertyChanged("TestFacility", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Comments
        /// </summary>
        [SessionData(false)]
        public string Comments
        {
            get
            {
                return this.comments;
            }

            set
            {
                if (this.comments != value)
                {
                    this.comments = value;
                    // Every setter in this class passes false as the second argument, so all of
                    // these properties are reported through the base class in the same way.
                    this.OnPropertyChanged("Comments", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the VehicleModel.
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get
            {
                return this.vehicleModel;
            }

            set
            {
                if (this.vehicleModel != value)
                {
                    this.vehicleModel = value;
                    this.OnPropertyChanged("VehicleModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Vehicle Number.
        /// </summary>
        [SessionData(false)]
        public string VehicleNumber
        {
            get
            {
                return this.vehicleNumber;
            }

            set
            {
                if (this.vehicleNumber != value)
                {
                    this.vehicleNumber = value;
                    this.OnPropertyChanged("VehicleNumber", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Driver Name.
        /// </summary>
        [SessionData(false)]
        public string DriverName
        {
            get
            {
                return this.driverName;
            }

            set
            {
                if (this.driverName != value)
                {
                    this.driverName = value;
                    this.OnPropertyChanged("DriverName", false);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating how many tabs are used by this test.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                // A constant, so the tab count does not depend on any session value or on which
                // properties have been filled in.
                return 4;
            }
        }

        /// <summary>
        /// Gets or sets the unladen kerb mass.
        /// </summary>
        [SessionData(false)]
        public double UnladenKerbMass
        {
            get
            {
                return this.unladenKerbMass;
            }

            set
            {
                // For doubles, != compares numerically, so 0.0 and -0.0 count as equal and raise
                // nothing. NaN never equals itself, so assigning NaN again stores it and raises
                // the event each time.
                if (this.unladenKerbMass != value)
                {
                    this.unladenKerbMass = value;
                    this.OnPropertyChanged("UnladenKerbMass", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Weather.
        /// </summary>
        [SessionData(false)]
        public string Weather
        {
            get
            {
                return this.weather;
            }

            set
            {
                if (this.weather != value)
                {
                    this.weather = value;
                    this.OnPropertyChanged("Weather", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Temperature.
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get
            {
                return this.temperature;
            }

            set
            {
                // No equality check comes first here. Assigning the current temperature again
                // still calls OnPropertyChanged, so loading the same session twice raises this
                // notification both times, unlike the guarded properties.
                this.temperature = value;
                this.OnPropertyChanged("Temperature", false);
            }
        }

        /// <summary>
        /// Gets or sets the Track Temperature.
        /// </summary>
        [SessionData(false)]
        public double TrackTemperature
        {
            get
            {
                return this.trackTemperature;
            }

            set
            {
                // Same unguarded pattern as Temperature: each assignment, changed or not, stores
                // the value and reports TrackTemperature.
                this.trackTemperature = value;
                this.OnPropertyChanged("TrackTemperature", false);
            }
        }

        /// <summary>
        /// Gets or sets the Humidity Percentage.
        /// </summary>
        [SessionData(false)]
        public double HumidityPercentage
        {
            get
            {
                return this.humidityPercentage;
            }

            set
            {
                // Also unguarded, so HumidityPercentage is reported on every set even when the
                // stored number stays the same.
                this.humidityPercentage = value;
                this.OnPropertyChanged("HumidityPercentage", false);
            }
        }

        /// <summary>
        /// Gets or sets the wind speed.
        /// </summary>
        [SessionData(false)]
        public double WindSpeed
        {
            get
            {
                return this.windSpeed;
            }

            set
            {
                // Guarded again: wind speed is stored and reported only when the new value differs
                // numerically from the current one.
                if (this.windSpeed != value)
                {
                    this.windSpeed = value;
                    this.OnPropertyChanged("WindSpeed", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the wind Direction.
        /// </summary>
        [SessionData(false)]
        public string WindDirection
        {
            get
            {
                return this.windDirection;
            }

            set
            {
                // Wind direction is free text, so "N" and "n" count as different values and a
                // change between them is reported.
                if (this.windDirection != value)
                {
                    this.windDirection = value;
                    this.OnPropertyChanged("WindDirection", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Ambient Illumination.
        /// </summary>
        [SessionData(false)]
        public double AmbientIllumination
        {
            get
            {
                return this.ambientIllumination;
            }

            set
            {
                if (this.ambientIllumination != value)
                {
                    this.ambientIllumination = value;
                    this.OnPropertyChanged("AmbientIllumination", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the FrontTyreSize.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreSize
        {
            get
            {
                return this.frontTyreSize;
            }

            set
            {
                if (this.frontTyreSize != value)
                {
                    this.frontTyreSize = value;
                    // Each tyre property is independent; changing the front size does not touch
                    // the front model, pressure or any back tyre value.
                    this.OnPropertyChanged("FrontTyreSize", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the FrontTyreModel.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreModel
        {
            get
            {
                return this.frontTyreModel;
            }

            set
            {
                if (this.frontTyreModel != value)
                {
                    this.frontTyreModel = value;
                    this.OnPropertyChanged("FrontTyreModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the FrontTyrePressure.
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressure
        {
            get
            {
                return this.frontTyrePressure;
            }

            set
            {
                if (this.frontTyrePressure != value)
                {
                    // Pressure is a plain double with no unit attached, so front and back
                    // pressures should be set in the same unit by whoever fills them in.
                    this.frontTyrePressure = value;
                    this.OnPropertyChanged("FrontTyrePressure", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the BackTyreSize.
        /// </summary>
        [SessionData(false)]
        public string BackTyreSize
        {
            get
            {
                return this.backTyreSize;
            }

            set
            {
                if (this.backTyreSize != value)
                {
                    this.backTyreSize = value;
                    this.OnPropertyChanged("BackTyreSize", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the BackTyreModel.
        /// </summary>
        [SessionData(false)]
        public string BackTyreModel
        {
            get
            {
                return this.backTyreModel;
            }

            set
            {
                if (this.backTyreModel != value)
                {
                    this.backTyreModel = value;
                    this.OnPropertyChanged("BackTyreModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the BackTyrePressure.
        /// </summary>
        [SessionData(false)]
        public double BackTyrePressure
        {
            get
            {
                return this.backTyrePressure;
            }

            set
            {
                if (this.backTyrePressure != value)
                {
                    this.backTyrePressure = value;
                    // The back tyre group mirrors the front one field for field, each with its own
                    // guard and its own notification name.
                    this.OnPropertyChanged("BackTyrePressure", false);
                }
            }
        }
    }
}
