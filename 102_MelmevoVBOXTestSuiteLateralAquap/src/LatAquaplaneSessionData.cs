using System.Data.Common;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    /// <summary>
    /// Session Data of Lateral Aquaplane Test.
    /// </summary>
    public class LatAquaplaneSessionData : SessionDataBase
    {
        /// <summary>
        /// Session details entered by the user, spread across four tabs; every field starts as null
        /// or zero until it is set.
        /// </summary>
        public LatAquaplaneSessionData()
        {
        }

        #region Private fields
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

        #region Session Data
        #region Test tab 
        /// <summary>
        /// Gets or sets the test track.
        /// </summary>
        /// <value>
        /// The test track.
        /// </value>
        [SessionData(false)]
        public string TestTrack
        {
            // Each setter below raises OnPropertyChanged only when the value really changes, so
            // assigning the same value again does not notify bindings.
            get { return testTrack; }
            // Strings are compared with the != operator, so text that differs only in case still
            // counts as a change.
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
        /// Gets or sets the test facility.
        /// </summary>
        /// <value>
        /// The test facility.
        /// </value>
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
        /// Gets or sets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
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
        /// Gets or sets the weather.
        /// </summary>
        /// <value>
        /// The weather.
        /// </value>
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
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        [SessionData(false)]
        public double Temperature
        {
            // The numeric fields store plain doubles with no unit and no range check; any value is
            // accepted, including negative ones.
            get { return temperature; }
            set
            {
                // Because a double NaN is never equal to itself, assigning NaN to a field that
                // already holds NaN still raises the notification.
                if (temperature != value)
                {
                    temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        /// <summary>
        /// Gets or sets the track temperature.
        /// </summary>
        /// <value>
        /// The track temperature.
        /// </value>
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
        /// Gets or sets the humidity.
        /// </summary>
        /// <value>
        /// The humidity.
        /// </value>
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
        /// Gets or sets the wind speed.
        /// </summary>
        /// <value>
        /// The wind speed.
        /// </value>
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
        #endregion

        #region Vehicle tab
        /// <summary>
        /// Gets or sets the vehicle model.
        /// </summary>
        /// <value>
        /// The vehicle model.
        /// </value>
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
        /// Gets or sets the vehicle number.
        /// </summary>
        /// <value>
        /// The vehicle number.
        /// </value>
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
        /// Gets or sets the name of the driver.
        /// </summary>
        /// <value>
        /// The name of the driver.
        /// </value>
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
        #endregion

        #region Tyres and wheels tab
        /// <summary>
        /// Gets or sets the front tyre make.
        /// </summary>
        /// <value>
        /// The front tyre make.
        /// </value>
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
        /// Gets or sets the rear tyre make.
        /// </summary>
        /// <value>
        /// The rear tyre make.
        /// </value>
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
        /// Gets or sets the front tyre dimensions.
        /// </summary>
        /// <value>
        /// The front tyre dimensions.
        /// </value>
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
        /// Gets or sets the rear tyre dimensions.
        /// </summary>
        /// <value>
        /// The rear tyre dimensions.
        /// </value>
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
        /// Gets or sets the front tyre model.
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
        /// Gets or sets the rear tyre model.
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
        /// Gets or sets the front tyre pressure.
        /// </summary>
        /// <value>
        /// The front tyre pressure.
        /// </value>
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
        /// Gets or sets the rear tyre pressure.
        /// </summary>
        /// <value>
        /// The rear tyre pressure.
        /// </value>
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
        /// Gets or sets the front wheel dimensions.
        /// </summary>
        /// <value>
        /// The front wheel dimensions.
        /// </value>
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
        /// Gets or sets the rear wheel dimensions.
        /// </summary>
        /// <value>
        /// The rear wheel dimensions.
        /// </value>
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

        /// <summary>
        /// Gets the number of tabs
        /// </summary>
        protected override int? NumberOfTabs
        {
            // Must match the number of tabs that group the session properties: test, vehicle, and
            // tyres and wheels, with one more tab counted by the base layout.
            get { return 4; }
        }
        #endregion
    }
}
