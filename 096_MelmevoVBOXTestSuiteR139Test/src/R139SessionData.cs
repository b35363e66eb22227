namespace Melmevo.VBOXTestSuite.R139Test
{
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase;

    /// <summary>
    /// Defines the <see cref="R139SessionData" />
    /// </summary>
    public class R139SessionData : SessionDataBase
    {
        /// <summary>
        /// Defines the vehicleModel
        /// </summary>
        private string vehicleModel;

        /// <summary>
        /// Defines the vehicleNumber
        /// </summary>
        private string vehicleNumber;

        /// <summary>
        /// Defines the driverName
        /// </summary>
        private string driverName;

        /// <summary>
        /// Defines the vehicleWeight
        /// </summary>
        private double vehicleWeight;

        /// <summary>
        /// Defines the transmission
        /// </summary>
        private string transmission;

        /// <summary>
        /// Defines the engineSize
        /// </summary>
        private string engineSize;
        /// <summary>
        /// Defines the power
        /// </summary>
        private string power;

        /// <summary>
        /// Defines the frontAxleBrake
        /// </summary>
        private string frontAxleBrake;
        /// <summary>
        /// Defines the frontAxleDiscDrum
        /// </summary>
        private string frontAxleDiscDrum;
        /// <summary>
        /// Defines the frontAxlePads
        /// </summary>
        private string frontAxlePads;
        /// <summary>
        /// Defines the frontAxleWeightUnladen
        /// </summary>
        private double frontAxleWeightUnladen;

        /// <summary>
        /// Defines the frontAxleWeightLaden
        /// </summary>
        private double frontAxleWeightLaden;

        /// <summary>
        /// Defines the rearAxleBrake
        /// </summary>
        private string rearAxleBrake;
        /// <summary>
        /// Defines the rearAxleDiscDrum
        /// </summary>
        private string rearAxleDiscDrum;

        /// <summary>
        /// Defines the rearAxlePads
        /// </summary>
        private string rearAxlePads;
        /// <summary>
        /// Defines the rearAxleWeightUnladen
        /// </summary>
        private double rearAxleWeightUnladen;
        /// <summary>
        /// Defines the rearAxleWeightLaden
        /// </summary>
        private double rearAxleWeightLaden;
        /// <summary>
        /// Defines the frontTyreMake
        /// </summary>
        private string frontTyreMake;

        /// <summary>
        /// Defines the rearTyreMake
        /// </summary>
        private string rearTyreMake;
        /// <summary>
        /// Defines the frontTyreDimensions
        /// </summary>
        private string frontTyreDimensions;

        /// <summary>
        /// Defines the rearTyreDimensions
        /// </summary>
        private string rearTyreDimensions;
        /// <summary>
        /// Defines the frontTyreModel
        /// </summary>
        private string frontTyreModel;

        /// <summary>
        /// Defines the rearTyreModel
        /// </summary>
        private string rearTyreModel;
        /// <summary>
        /// Defines the frontTyrePressureUnladen
        /// </summary>
        private double frontTyrePressureUnladen;

        /// <summary>
        /// Defines the rearTyrePressureUnladen
        /// </summary>
        private double rearTyrePressureUnladen;

        /// <summary>
        /// Defines the frontTyrePressureLaden
        /// </summary>
        private double frontTyrePressureLaden;

        /// <summary>
        /// Defines the rearTyrePressureLaden
        /// </summary>
        private double rearTyrePressureLaden;

        /// <summary>
        /// Defines the frontWheelMaterial
        /// </summary>
        private string frontWheelMaterial;
        /// <summary>
        /// Defines the rearWheelMaterial
        /// </summary>
        private string rearWheelMaterial;

        /// <summary>
        /// Defines the frontWheelDimensions
        /// </summary>
        private string frontWheelDimensions;
        /// <summary>
        /// Defines the rearWheelDimensions
        /// </summary>
        private string rearWheelDimensions;

        /// <summary>
        /// Defines the absescManufacturer
        /// </summary>
        private string absescManufacturer;

        /// <summary>
        /// Defines the absescModel
        /// </summary>
        private string absescModel;

        /// <summary>
        /// Defines the absescHardwareSoftware
        /// </summary>
        private string absescHardwareSoftware;

        /// <summary>
        /// Defines the testTrack
        /// </summary>
        private string testTrack;
        /// <summary>
        /// Defines the testFacility
        /// </summary>
        private string testFacility;
        /// <summary>
        /// Defines the comments
        /// </summary>
        private string comments;

        /// <summary>
        /// Defines the roadType
        /// </summary>
        private string roadType;

        /// <summary>
        /// Defines the weather
        /// </summary>
        private string weather;
        /// <summary>
        /// Defines the temperature
        /// </summary>
        private double temperature;
        /// <summary>
        /// Defines the trackTemperature
        /// </summary>
        private double trackTemperature;

        /// <summary>
        /// Defines the humidity
        /// </summary>
        private double humidity;
        /// <summary>
        /// Defines the windSpeed
        /// </summary>
        private double windSpeed;

        /// <summary>
        /// Defines the thresholdForce
        /// </summary>
        private double thresholdForce;
        /// <summary>
        /// Defines the thresholdDecel
        /// </summary>
        private double thresholdDecel;

        /// <summary>
        /// Defines the thresholdPressure
        /// </summary>
        private double thresholdPressure;
        /// <summary>
        /// Gets or sets the aMax g force
        /// </summary>
        public AccelerationG? aMax { get; internal set; }

        /// <summary>
        /// Gets or sets the aABS g force
        /// </summary>
        public AccelerationG? aABS { get; internal set; }

        /// <summary>
        /// Gets or sets the aBAS g force
        /// </summary>
        public AccelerationG? aBAS { get; internal set; }

        /// <summary>
        /// Gets or sets the fABS
        /// </summary>
        public DataWithoutUnit? fABS { get; internal set; }

        /// <summary>
        /// Gets or sets the fABSUpper
        /// </summary>
        public DataWithoutUnit? fABSUpper { get; internal set; }

        /// <summary>
        /// Gets or sets the fABSLower
        /// </summary>
        public DataWithoutUnit? fABSLower { get; internal set; }
        /// <summary>
        /// Gets or sets the VehicleModel
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            // Null and "" are both possible values. The report treats both as blank when deciding
            // whether section 1 is shown.
            get
            {
                return this.vehicleModel;
            }

            set
            {
                // Change notification fires only when the value actually differs. String
                // inequality here is an ordinal value comparison, so changing "abc" to "ABC"
                // raises the event, while setting the same text again does not.
                if (this.vehicleModel != value)
                {
                    this.vehicleModel = value;
                    // The name passed must match the property name exactly. Bindings and listeners
                    // matching on the name would not see the change if the two drift apart.
                    this.OnPropertyChanged("VehicleModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the VehicleNumber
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
                // Notification is raised only on a real change, the same rule as VehicleModel.
                if (this.vehicleNumber != value)
                {
                    this.vehicleNumber = value;
                    this.OnPropertyChanged("VehicleNumber");
                }
            }
        }

        /// <summary>
        /// Gets or sets the DriverName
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
                // Notification is raised only on a real change, the same rule as VehicleModel.
                if (this.driverName != value)
                {
                    this.driverName = value;
                    this.OnPropertyChanged("DriverName");
                }
            }
        }


        /// <summary>
        /// Gets or sets the Vehicle Weight
        /// </summary>
        [SessionData(true)]
        public double VehicleWeight
        {
            // This is the only property in the class marked SessionData(true). It is also not read
            // by any report section check shown.
            get
            {
                return this.vehicleWeight;
            }
            set
            {
                // For doubles, NaN != NaN is always true, so assigning NaN raises PropertyChanged
                // on every set, even when the field already holds NaN.
                if (this.vehicleWeight != value)
                {
                    this.vehicleWeight = value;
                    // The event name must stay "VehicleWeight" to match the property.
                    this.OnPropertyChanged("VehicleWeight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Transmission
        /// </summary>
        [SessionData(false)]
        public string Transmission
        {
            get
            {
                return this.transmission;
            }

            set
            {
                // Notification is raised only on a real change, the same rule as VehicleModel.
                if (this.transmission != value)
                {
                    this.transmission = value;
                    this.OnPropertyChanged("Transmission");
                }
            }
        }
        /// <summary>
        /// Gets or sets the EngineSize
        /// </summary>
        [SessionData(false)]
        public string EngineSize
        {
            get
            {
                return this.engineSize;
            }

            set
            {
                // Power and EngineSize are kept as free text, so no numeric check or unit
                // conversion applies to them.
                if (this.engineSize != value)
                {
                    this.engineSize = value;
                    this.OnPropertyChanged("EngineSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Power
        /// </summary>
        [SessionData(false)]
        public string Power
        {
            get
            {
                return this.power;
            }

            set
            {
                if (this.power != value)
                {
                    this.power = value;
                    this.OnPropertyChanged("Power");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Front Axle Brake
        /// </summary>
        [SessionData(false)]
        public string FrontAxleBrake
        {
            get
            {
                return this.frontAxleBrake;
            }

            set
            {
                // A blank value here counts toward hiding section 3 in the report.
                if (this.frontAxleBrake != value)
                {
                    this.frontAxleBrake = value;
                    this.OnPropertyChanged("FrontAxleBrake");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Front Axle DiscDrum
        /// </summary>
        [SessionData(false)]
        public string FrontAxleDiscDrum
        {
            get
            {
                return this.frontAxleDiscDrum;
            }

            set
            {
                if (this.frontAxleDiscDrum != value)
                {
                    this.frontAxleDiscDrum = value;
                    this.OnPropertyChanged("FrontAxleDiscDrum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Front Axle Pads
        /// </summary>
        [SessionData(false)]
        public string FrontAxlePads
        {
            get
            {
                return this.frontAxlePads;
            }

            set
            {
                if (this.frontAxlePads != value)
                {
                    this.frontAxlePads = value;
                    this.OnPropertyChanged("FrontAxlePads");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Front Axle WeightUnladen
        /// </summary>
        [SessionData(false)]
        public double FrontAxleWeightUnladen
        {
            get
            {
                return this.frontAxleWeightUnladen;
            }

            set
            {
                // Weights are stored as plain doubles and the report reads them as kilograms. Zero
                // is treated as unset when section 3 decides whether to show.
                if (this.frontAxleWeightUnladen != value)
                {
                    this.frontAxleWeightUnladen = value;
                    this.OnPropertyChanged("FrontAxleWeightUnladen");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Front Axle WeightLaden
        /// </summary>
        [SessionData(false)]
        public double FrontAxleWeightLaden
        {
            get
            {
                return this.frontAxleWeightLaden;
            }

            set
            {
                // The same zero-means-unset rule applies as for FrontAxleWeightUnladen. Assigning
                // NaN always raises the event, because NaN != NaN.
                if (this.frontAxleWeightLaden != value)
                {
                    this.frontAxleWeightLaden = value;
                    this.OnPropertyChanged("FrontAxleWeightLaden");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Rear Axle Brake
        /// </summary>
        [SessionData(false)]
        public string RearAxleBrake
        {
            get
            {
                return this.rearAxleBrake;
            }

            set
            {
                if (this.rearAxleBrake != value)
                {
                    this.rearAxleBrake = value;
                    this.OnPropertyChanged("RearAxleBrake");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Rear Axle DiscDrum
        /// </summary>
        [SessionData(false)]
        public string RearAxleDiscDrum
        {
            get
            {
                return this.rearAxleDiscDrum;
            }

            set
            {
                if (this.rearAxleDiscDrum != value)
                {
                    this.rearAxleDiscDrum = value;
                    this.OnPropertyChanged("RearAxleDiscDrum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Rear Axle Pads
        /// </summary>
        [SessionData(false)]
        public string RearAxlePads
        {
            get
            {
                return this.rearAxlePads;
            }

            set
            {
                if (this.rearAxlePads != value)
                {
                    this.rearAxlePads = value;
                    this.OnPropertyChanged("RearAxlePads");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Rear Axle WeightUnladen
        /// </summary>
        [SessionData(false)]
        public double RearAxleWeightUnladen
        {
            get
            {
                return this.rearAxleWeightUnladen;
            }

            set
            {
                // The same zero-means-unset rule applies as for the front axle weights.
                if (this.rearAxleWeightUnladen != value)
                {
                    this.rearAxleWeightUnladen = value;
                    this.OnPropertyChanged("RearAxleWeightUnladen");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  Rear Axle WeightLaden
        /// </summary>
        [SessionData(false)]
        public double RearAxleWeightLaden
        {
            get
            {
                return this.rearAxleWeightLaden;
            }

            set
            {
                // The same zero-means-unset rule applies as for the front axle weights.
                if (this.rearAxleWeightLaden != value)
                {
                    this.rearAxleWeightLaden = value;
                    this.OnPropertyChanged("RearAxleWeightLaden");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front TyreMake
        /// </summary>
        [SessionData(false)]
        public string FrontTyreMake
        {
            get
            {
                return this.frontTyreMake;
            }

            set
            {
                // A blank make counts toward hiding section 4.
                if (this.frontTyreMake != value)
                {
                    this.frontTyreMake = value;
                    this.OnPropertyChanged("FrontTyreMake");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear TyreMake
        /// </summary>
        [SessionData(false)]
        public string RearTyreMake
        {
            get
            {
                return this.rearTyreMake;
            }

            set
            {
                if (this.rearTyreMake != value)
                {
                    this.rearTyreMake = value;
                    this.OnPropertyChanged("RearTyreMake");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front TyreDimensions
        /// </summary>
        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get
            {
                return this.frontTyreDimensions;
            }

            set
            {
                if (this.frontTyreDimensions != value)
                {
                    this.frontTyreDimensions = value;
                    this.OnPropertyChanged("FrontTyreDimensions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear TyreDimensions
        /// </summary>
        [SessionData(false)]
        public string RearTyreDimensions
        {
            get
            {
                return this.rearTyreDimensions;
            }

            set
            {
                if (this.rearTyreDimensions != value)
                {
                    this.rearTyreDimensions = value;
                    this.OnPropertyChanged("RearTyreDimensions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front TyreModel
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
                    this.OnPropertyChanged("FrontTyreModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear TyreModel
        /// </summary>
        [SessionData(false)]
        public string RearTyreModel
        {
            get
            {
                return this.rearTyreModel;
            }

            set
            {
                if (this.rearTyreModel != value)
                {
                    this.rearTyreModel = value;
                    this.OnPropertyChanged("RearTyreModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front TyrePressureUnladen
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressureUnladen
        {
            get
            {
                return this.frontTyrePressureUnladen;
            }

            set
            {
                // Pressures are stored as plain doubles and the report reads them as psi. Exactly
                // 0 counts as not entered when section 4 decides whether to show.
                if (this.frontTyrePressureUnladen != value)
                {
                    this.frontTyrePressureUnladen = value;
                    this.OnPropertyChanged("FrontTyrePressureUnladen");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear TyrePressureUnladen
        /// </summary>
        [SessionData(false)]
        public double RearTyrePressureUnladen
        {
            get
            {
                return this.rearTyrePressureUnladen;
            }

            set
            {
                // The same zero-means-unset rule applies as for FrontTyrePressureUnladen.
                if (this.rearTyrePressureUnladen != value)
                {
                    this.rearTyrePressureUnladen = value;
                    this.OnPropertyChanged("RearTyrePressureUnladen");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front TyrePressureLaden
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressureLaden
        {
            get
            {
                return this.frontTyrePressureLaden;
            }

            set
            {
                // The same zero-means-unset rule applies as for FrontTyrePressureUnladen.
                if (this.frontTyrePressureLaden != value)
                {
                    this.frontTyrePressureLaden = value;
                    this.OnPropertyChanged("FrontTyrePressureLaden");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear TyrePressureLaden
        /// </summary>
        [SessionData(false)]
        public double RearTyrePressureLaden
        {
            get
            {
                return this.rearTyrePressureLaden;
            }

            set
            {
                // The same zero-means-unset rule applies as for FrontTyrePressureUnladen.
                if (this.rearTyrePressureLaden != value)
                {
                    this.rearTyrePressureLaden = value;
                    this.OnPropertyChanged("RearTyrePressureLaden");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front WheelMaterial
        /// </summary>
        [SessionData(false)]
        public string FrontWheelMaterial
        {
            get
            {
                return this.frontWheelMaterial;
            }

            set
            {
                if (this.frontWheelMaterial != value)
                {
                    this.frontWheelMaterial = value;
                    this.OnPropertyChanged("FrontWheelMaterial");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear WheelMaterial
        /// </summary>
        [SessionData(false)]
        public string RearWheelMaterial
        {
            get
            {
                return this.rearWheelMaterial;
            }

            set
            {
                if (this.rearWheelMaterial != value)
                {
                    this.rearWheelMaterial = value;
                    this.OnPropertyChanged("RearWheelMaterial");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front WheelDimensions
        /// </summary>
        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get
            {
                return this.frontWheelDimensions;
            }

            set
            {
                if (this.frontWheelDimensions != value)
                {
                    this.frontWheelDimensions = value;
                    this.OnPropertyChanged("FrontWheelDimensions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear WheelDimensions
        /// </summary>
        [SessionData(false)]
        public string RearWheelDimensions
        {
            get
            {
                return this.rearWheelDimensions;
            }

            set
            {
                if (this.rearWheelDimensions != value)
                {
                    this.rearWheelDimensions = value;
                    this.OnPropertyChanged("RearWheelDimensions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ABSESCManufacturer
        /// </summary>
        [SessionData(false)]
        public string ABSESCManufacturer
        {
            get
            {
                return this.absescManufacturer;
            }

            set
            {
                // Section 5 is shown as soon as this value or either of the other two ABS/ESC
                // fields is non-blank.
                if (this.absescManufacturer != value)
                {
                    this.absescManufacturer = value;
                    this.OnPropertyChanged("ABSESCManufacturer");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ABSESCModel
        /// </summary>
        [SessionData(false)]
        public string ABSESCModel
        {
            get
            {
                return this.absescModel;
            }

            set
            {
                if (this.absescModel != value)
                {
                    this.absescModel = value;
                    this.OnPropertyChanged("ABSESCModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ABSESCHardwareSoftware
        /// </summary>
        [SessionData(false)]
        public string ABSESCHardwareSoftware
        {
            get
            {
                return this.absescHardwareSoftware;
            }

            set
            {
                if (this.absescHardwareSoftware != value)
                {
                    this.absescHardwareSoftware = value;
                    this.OnPropertyChanged("ABSESCHardwareSoftware");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Test Track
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
                // TestTrack is one of the ten fields that decide whether section 1 is shown.
                if (this.testTrack != value)
                {
                    this.testTrack = value;
                    this.OnPropertyChanged("TestTrack");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Test Facility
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
                    this.OnPropertyChanged("TestFacility");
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
                // Comments feed section 1 visibility, so text entered here alone is enough to show
                // that section.
                if (this.comments != value)
                {
                    this.comments = value;
                    this.OnPropertyChanged("Comments");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Test Road Type
        /// </summary>
        [SessionData(false)]
        public string RoadType
        {
            get
            {
                return this.roadType;
            }

            set
            {
                if (this.roadType != value)
                {
                    this.roadType = value;
                    this.OnPropertyChanged("RoadType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Weather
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
                    this.OnPropertyChanged("Weather");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Temperature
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
                // The report reads this as degrees Celsius. A stored 0 is indistinguishable from
                // not entered when section 2 decides whether to show.
                if (this.temperature != value)
                {
                    this.temperature = value;
                    this.OnPropertyChanged("Temperature");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Track Temperature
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
                // The same Celsius reading and the same zero-means-unset rule apply as for
                // Temperature.
                if (this.trackTemperature != value)
                {
                    this.trackTemperature = value;
                    this.OnPropertyChanged("TrackTemperature");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Humidity
        /// </summary>
        [SessionData(false)]
        public double Humidity
        {
            get
            {
                return this.humidity;
            }

            set
            {
                // This is stored as a plain number that the report prints with a "%" suffix. Zero
                // is treated as unset when section 2 decides whether to show.
                if (this.humidity != value)
                {
                    this.humidity = value;
                    this.OnPropertyChanged("Humidity");
                }
            }
        }

        /// <summary>
        /// Gets or sets the WindSpeed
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
                // The report reads this as kilometres per hour and converts it to the user's speed
                // unit. Zero is treated as unset when section 2 decides whether to show.
                if (this.windSpeed != value)
                {
                    this.windSpeed = value;
                    this.OnPropertyChanged("WindSpeed");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Force Margin for Threshold Calculations
        /// </summary>
        [SessionData(false)]
        public double ThresholdForce
        {
            get
            {
                return this.thresholdForce;
            }

            set
            {
                // None of the three threshold values is read by the report data shown, and they
                // take no part in any section-visibility check.
                if (this.thresholdForce != value)
                {
                    this.thresholdForce = value;
                    this.OnPropertyChanged("ThresholdForce");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Decel Constant Error Margin for Threshold Calculations
        /// </summary>
        [SessionData(false)]
        public double ThresholdDecel
        {
            get
            {
                return this.thresholdDecel;
            }

            set
            {
                // Change notification fires only on a real change, the same rule as the other
                // setters.
                if (this.thresholdDecel != value)
                {
                    this.thresholdDecel = value;
                    this.OnPropertyChanged("ThresholdDecel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Pressure Calculations
        /// </summary>
        [SessionData(false)]
        public double ThresholdPressure
        {
            get
            {
                return this.thresholdPressure;
            }

            set
            {
                // Change notification fires only on a real change, the same rule as the other
                // setters.
                if (this.thresholdPressure != value)
                {
                    this.thresholdPressure = value;
                    this.OnPropertyChanged("ThresholdPressure");
                }
            }
        }


        /// <summary>
        /// Gets the NumberOfTabs
        /// </summary>
        protected override int? NumberOfTabs => 5;
    }
}
