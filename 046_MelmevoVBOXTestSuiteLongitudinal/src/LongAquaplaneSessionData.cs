using System.Xml.Serialization;

using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{  
    /// <summary>
    /// Class to hold the user-recorded data of a test session: comments, temperatures etc.
    /// </summary>
    public class LongAquaplaneSessionData : SessionDataBase
    {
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

        /// <summary>
        /// Parameterless constructor. Every string field starts as null and every double as 0 until
        /// set.
        /// </summary>
        public LongAquaplaneSessionData()
        {
            
        }

        /// <summary>
        /// Gets or sets the name of the test track.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get
            {
                return testTrack;
            }

            set
            {
                // String != compares by value, so assigning an equal string raises no
                // notification. Null to null is also treated as unchanged.
                if (testTrack != value)
                {
                    testTrack = value;
                    // The name passed must match the property name exactly, or listeners bound to
                    // TestTrack will not refresh.
                    OnPropertyChanged("TestTrack", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the test facility.
        /// </summary>
        [SessionData(false)]
        public string TestFacility
        {
            get
            {
                return testFacility;
            }

            set
            {
                if (testFacility != value)
                {
                    testFacility = value;
                    OnPropertyChanged("TestFacility", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the comments about the test.
        /// </summary>
        [SessionData(false)]
        public string Comments
        {
            get
            {
                return comments;
            }

            set
            {
                // Comments may be long free text. Re-assigning the same text still raises nothing,
                // because the comparison is by content, not reference.
                if (comments != value)
                {
                    comments = value;
                    OnPropertyChanged("Comments", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the weather during the test.
        /// </summary>
        [SessionData(false)]
        public string Weather
        {
            get
            {
                return weather;
            }

            set
            {
                if (weather != value)
                {
                    weather = value;
                    OnPropertyChanged("Weather", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the temperature during the test.
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get
            {
                return temperature;
            }

            set
            {
                // Double != is exact. For example, 20.0 then 20.0000001 counts as a change and
                // notifies. Because NaN != NaN is true, assigning NaN raises a notification every
                // time, even when the value is already NaN.
                if (temperature != value)
                {
                    temperature = value;
                    // Temperature is notified only after the field is written, so a handler
                    // reading the property sees the new value.
                    OnPropertyChanged("Temperature", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the temperature of the test track.
        /// </summary>
        [SessionData(false)]
        public double TrackTemperature
        {
            get
            {
                return trackTemperature;
            }

            set
            {
                // Exact comparison, as for Temperature. A reading that differs only by rounding
                // still raises a change.
                if (trackTemperature != value)
                {
                    trackTemperature = value;
                    OnPropertyChanged("TrackTemperature", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the humidity during the test.
        /// </summary>
        [SessionData(false)]
        public double Humidity
        {
            get
            {
                return humidity;
            }

            set
            {
                // No range is enforced. Negative values and values above 100 are stored and
                // notified like any other.
                if (humidity != value)
                {
                    humidity = value;
                    OnPropertyChanged("Humidity", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the wind speed during the test.
        /// </summary>
        [SessionData(false)]
        public double WindSpeed
        {
            get
            {
                return windSpeed;
            }

            set
            {
                // Zero is the initial value, so setting 0 on a new instance raises no
                // notification.
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged("WindSpeed", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the test vehicle.
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get
            {
                return vehicleModel;
            }

            set
            {
                // The field is written before notifying, so handlers always observe the stored
                // value.
                if (vehicleModel != value)
                {
                    vehicleModel = value;
                    OnPropertyChanged("VehicleModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of the test vehicle.
        /// </summary>
        [SessionData(false)]
        public string VehicleNumber
        {
            get
            {
                return vehicleNumber;
            }

            set
            {
                // Kept as a string, so identifiers with leading zeros or letters survive
                // unchanged.
                if (vehicleNumber != value)
                {
                    vehicleNumber = value;
                    OnPropertyChanged("VehicleNumber", false);
                }
            }
        }
   
        /// <summary>
        /// Gets or sets the driver's name.
        /// </summary>
        [SessionData(false)]
        public string DriverName
        {
            get
            {
                return driverName;
            }

            set
            {
                // Setting null after a name clears it and notifies. Setting null on a new instance
                // does not, since the field is already null.
                if (driverName != value)
                {
                    driverName = value;
                    OnPropertyChanged("DriverName", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the front tyre make.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreMake
        {
            get
            {
                return frontTyreMake;
            }

            set
            {
                // The front and rear tyre properties each raise their own notification. Changing
                // one axle never signals the other.
                if (frontTyreMake != value)
                {
                    frontTyreMake = value;
                    OnPropertyChanged("FrontTyreMake", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the rear tyre make.
        /// </summary>
        [SessionData(false)]
        public string RearTyreMake
        {
            get
            {
                return rearTyreMake;
            }

            set
            {
                if (rearTyreMake != value)
                {
                    rearTyreMake = value;
                    OnPropertyChanged("RearTyreMake", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the front tyre dimensions.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get
            {
                return frontTyreDimensions;
            }

            set
            {
                // Dimensions are free text with no format check. Differently written but
                // equivalent sizes count as a change.
                if (frontTyreDimensions != value)
                {
                    frontTyreDimensions = value;
                    OnPropertyChanged("FrontTyreDimensions", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the rear tyre dimensions.
        /// </summary>
        [SessionData(false)]
        public string RearTyreDimensions
        {
            get
            {
                return rearTyreDimensions;
            }

            set
            {
                if (rearTyreDimensions != value)
                {
                    rearTyreDimensions = value;
                    OnPropertyChanged("RearTyreDimensions", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the tyre model/pattern used on the front axle.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreModel
        {
            get
            {
                return frontTyreModel;
            }

            set
            {
                // Case-sensitive comparison: changing only the letter case of the model name
                // raises a notification.
                if (frontTyreModel != value)
                {
                    frontTyreModel = value;
                    OnPropertyChanged("FrontTyreModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the tyre model/pattern used on the rear axle.
        /// </summary>
        [SessionData(false)]
        public string RearTyreModel
        {
            get
            {
                return rearTyreModel;
            }

            set
            {
                if (rearTyreModel != value)
                {
                    rearTyreModel = value;
                    OnPropertyChanged("RearTyreModel", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the front tyre pressure.
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressure
        {
            get
            {
                return frontTyrePressure;
            }

            set
            {
                // Exact double comparison. A pressure of 0 on a fresh instance is
                // indistinguishable from an unset one, and assigning 0 does not notify.
                if (frontTyrePressure != value)
                {
                    frontTyrePressure = value;
                    OnPropertyChanged("FrontTyrePressure", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the rear tyre pressure.
        /// </summary>
        [SessionData(false)]
        public double RearTyrePressure
        {
            get
            {
                return rearTyrePressure;
            }

            set
            {
                // Rear pressure is independent of the front. Equal values on both axles are still
                // stored separately.
                if (rearTyrePressure != value)
                {
                    rearTyrePressure = value;
                    OnPropertyChanged("RearTyrePressure", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the front wheel dimensions.
        /// </summary>
        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get
            {
                return frontWheelDimensions;
            }

            set
            {
                // Free text, like the tyre dimensions, so nothing here checks that the wheel and
                // tyre sizes agree.
                if (frontWheelDimensions != value)
                {
                    frontWheelDimensions = value;
                    OnPropertyChanged("FrontWheelDimensions", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the rear wheel dimensions.
        /// </summary>
        [SessionData(false)]
        public string RearWheelDimensions
        {
            get
            {
                return rearWheelDimensions;
            }

            set
            {
                // Only a differing value is written, so repeated assignments from a bound view do
                // not re-raise notifications.
                if (rearWheelDimensions != value)
                {
                    rearWheelDimensions = value;
                    OnPropertyChanged("RearWheelDimensions", false);
                }
            }
        }

        /// <summary>
        /// Gets the number of tabs used to display the session data.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                // Fixed tab count for this test's session data display. It does not vary with
                // which fields are filled in.
                return 4;
            }
        }
    }
}
