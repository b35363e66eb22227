using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R138Test
{
    /// <summary>
    /// The session data of the R138 test: the vehicle's offsets, which the start and end
    /// conditions use, the wind speed, which a run's wind check falls back on, and the vehicle,
    /// tyre and conditions details that the report shows.
    /// </summary>
    public class R138SessionData : SessionDataBase
    {
        #region fields

        private string testTrack;
        private string testFacility;
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        private double windSpeed;
        private string vehicleModel;
        private string vehicleNumber;
        private double kerbMass;
        private string engineModel;
        private string engineNumber;
        private double backgroundNoise;
        private double frontOffset;
        private double rearOffset;
        private string driverName;
        private string frontTyreMake;
        private string rearTyreMake;
        private string frontTyreDimensions;
        private string rearTyreDimensions;
        private string frontTyreModel;
        private string rearTyreModel;
        private double frontTyrePressure;
        private double rearTyrePressure;
        private string frontWheelDimensions;
        private string rearWheelDimensions;

        #endregion

        #region public properties

        /// <summary>
        /// Test track
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get { return testTrack; }
            set
            {
                if (testTrack != value)
                {
                    testTrack = value;
                    OnPropertyChanged("TestTrack");
                }
            }
        }

        /// <summary>
        /// Test facility
        /// </summary>
        [SessionData(false)]
        public string TestFacility
        {
            get { return testFacility; }
            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged("TestFacility");
                }
            }
        }

        /// <summary>
        /// Comments
        /// </summary>
        [SessionData(false)]
        public string Comments
        {
            get { return comments; }
            set
            {
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged("Comments");
                }
            }
        }

        /// <summary>
        /// Weather
        /// </summary>
        [SessionData(false)]
        public string Weather
        {
            get { return weather; }
            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged("Weather");
                }
            }
        }

        /// <summary>
        /// Temperature
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get { return temperature; }
            set
            {
                if (temperature != value)
                {
                    temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        /// <summary>
        /// Track temperature
        /// </summary>
        [SessionData(false)]
        public double TrackTemperature
        {
            get { return trackTemperature; }
            set
            {
                if (trackTemperature != value)
                {
                    trackTemperature = value;
                    OnPropertyChanged("TrackTemperature");
                }
            }
        }

        /// <summary>
        /// Humidity
        /// </summary>
        [SessionData(false)]
        public double Humidity
        {
            get { return humidity; }
            set
            {
                if (humidity != value)
                {
                    humidity = value;
                    OnPropertyChanged("Humidity");
                }
            }
        }

        /// <summary>
        /// Wind speed (m/s); a run's wind check uses it where no wind channel is set
        /// </summary>
        [SessionData(false)]
        public double WindSpeed
        {
            get { return windSpeed; }
            set
            {
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged("WindSpeed");
                }
            }
        }

        /// <summary>
        /// Test vehicle model
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get { return vehicleModel; }
            set
            {
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged("VehicleModel");
                }
            }
        }

        /// <summary>
        /// Vehicle number
        /// </summary>
        [SessionData(false)]
        public string VehicleNumber
        {
            get { return vehicleNumber; }
            set
            {
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    OnPropertyChanged("VehicleNumber");
                }
            }
        }

        /// <summary>
        /// Test vehicle kerb mass
        /// </summary>
        [SessionData(false)]
        public double KerbMass
        {
            get { return kerbMass; }
            set
            {
                if (kerbMass != value)
                {
                    kerbMass = value;
                    OnPropertyChanged("KerbMass");
                }
            }
        }

        /// <summary>
        /// Vehicle engine model
        /// </summary>
        [SessionData(false)]
        public string EngineModel
        {
            get { return engineModel; }
            set
            {
                if (engineModel != value)
                {
                    engineModel = value;
                    OnPropertyChanged("EngineModel");
                }
            }
        }

        /// <summary>
        /// Vehicle engine number
        /// </summary>
        [SessionData(false)]
        public string EngineNumber
        {
            get { return engineNumber; }
            set
            {
                if (engineNumber != value)
                {
                    engineNumber = value;
                    OnPropertyChanged("EngineNumber");
                }
            }
        }

        /// <summary>
        /// Background noise
        /// </summary>
        [SessionData(false)]
        public double BackgroundNoise
        {
            get { return backgroundNoise; }
            set
            {
                if (backgroundNoise != value)
                {
                    backgroundNoise = value;
                    OnPropertyChanged("BackgroundNoise");
                }
            }
        }

        /// <summary>
        /// Test vehicle front offset: the start and end conditions place the measured zone by it
        /// </summary>
        [SessionData(true)]
        public double FrontOffset
        {
            get { return frontOffset; }
            set
            {
                if (frontOffset != value)
                {
                    frontOffset = value;
                    OnPropertyChanged("FrontOffset");
                }
            }
        }

        /// <summary>
        /// Test vehicle rear offset: the start and end conditions place the measured zone by it
        /// </summary>
        [SessionData(true)]
        public double RearOffset
        {
            get { return rearOffset; }
            set
            {
                if (rearOffset != value)
                {
                    rearOffset = value;
                    OnPropertyChanged("RearOffset");
                }
            }
        }

        /// <summary>
        /// Driver's name
        /// </summary>
        [SessionData(false)]
        public string DriverName
        {
            get { return driverName; }
            set
            {
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged("DriverName");
                }
            }
        }

        /// <summary>
        /// Front tyre make
        /// </summary>
        [SessionData(false)]
        public string FrontTyreMake
        {
            get { return frontTyreMake; }
            set
            {
                if (frontTyreMake != value)
                {
                    frontTyreMake = value;
                    OnPropertyChanged("FrontTyreMake");
                }
            }
        }

        /// <summary>
        /// Rear tyre make
        /// </summary>
        [SessionData(false)]
        public string RearTyreMake
        {
            get { return rearTyreMake; }
            set
            {
                if (rearTyreMake != value)
                {
                    rearTyreMake = value;
                    OnPropertyChanged("RearTyreMake");
                }
            }
        }

        /// <summary>
        /// Front tyre dimensions
        /// </summary>
        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get { return frontTyreDimensions; }
            set
            {
                if (frontTyreDimensions != value)
                {
                    frontTyreDimensions = value;
                    OnPropertyChanged("FrontTyreDimensions");
                }
            }
        }

        /// <summary>
        /// Rear tyre dimensions
        /// </summary>
        [SessionData(false)]
        public string RearTyreDimensions
        {
            get { return rearTyreDimensions; }
            set
            {
                if (rearTyreDimensions != value)
                {
                    rearTyreDimensions = value;
                    OnPropertyChanged("RearTyreDimensions");
                }
            }
        }

        /// <summary>
        /// Front tyre model
        /// </summary>
        [SessionData(false)]
        public string FrontTyreModel
        {
            get { return frontTyreModel; }
            set
            {
                if (frontTyreModel != value)
                {
                    frontTyreModel = value;
                    OnPropertyChanged("FrontTyreModel");
                }
            }
        }

        /// <summary>
        /// Rear tyre model
        /// </summary>
        [SessionData(false)]
        public string RearTyreModel
        {
            get { return rearTyreModel; }
            set
            {
                if (rearTyreModel != value)
                {
                    rearTyreModel = value;
                    OnPropertyChanged("RearTyreModel");
                }
            }
        }

        /// <summary>
        /// Front tyre pressure
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressure
        {
            get { return frontTyrePressure; }
            set
            {
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged("FrontTyrePressure");
                }
            }
        }

        /// <summary>
        /// Rear tyre pressure
        /// </summary>
        [SessionData(false)]
        public double RearTyrePressure
        {
            get { return rearTyrePressure; }
            set
            {
                if (rearTyrePressure != value)
                {
                    rearTyrePressure = value;
                    OnPropertyChanged("RearTyrePressure");
                }
            }
        }

        /// <summary>
        /// Front wheel dimensions
        /// </summary>
        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get { return frontWheelDimensions; }
            set
            {
                if (frontWheelDimensions != value)
                {
                    frontWheelDimensions = value;
                    OnPropertyChanged("FrontWheelDimensions");
                }
            }
        }

        /// <summary>
        /// Rear wheel dimensions
        /// </summary>
        [SessionData(false)]
        public string RearWheelDimensions
        {
            get { return rearWheelDimensions; }
            set
            {
                if (rearWheelDimensions != value)
                {
                    rearWheelDimensions = value;
                    OnPropertyChanged("RearWheelDimensions");
                }
            }
        }

        #endregion
    }
}
