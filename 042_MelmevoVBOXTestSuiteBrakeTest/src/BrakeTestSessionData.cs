/*
 * Holds the descriptive entries of a brake-test session as change-notifying properties on top of
 * SessionDataBase: vehicle, front and rear axles, tyres, wheels, ABS/ESC unit and test conditions.
 * Every property follows one pattern. A private backing field holds the value, and the getter
 * returns it. The setter stores the new value and calls OnPropertyChanged with the property's own
 * name only when the value differs, so assigning the current value raises no notification. Each
 * property carries the SessionData attribute with false, and NumberOfTabs reports five tabs to the
 * base class.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest
{
    /// <summary>
    /// Abstract, so a concrete brake test's session data derives from it and inherits all of these
    /// entries and their notifications.
    /// </summary>
    public abstract class BrakeTestSessionData : SessionDataBase
    {
        /// <summary>
        /// Always 5, whatever entries are filled in. The nullable return type would allow null, but
        /// this override never returns it.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// The attribute argument is false on every property of this class, so a property added
        /// here matches the others only if it carries the same argument.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string VehicleModel
        {
            get
            {
                return this.vehicleModel;
            }
            set
            {
                // String != compares by value, so setting an equal string held in another instance
                // raises no notification. Null and empty are different values, so changing between
                // them does notify.
                if (this.vehicleModel != value)
                {
                    this.vehicleModel = value;
                    // The name is a string literal and must match the property name exactly.
                    // Renaming the property without updating this string would raise the
                    // notification under the old name.
                    this.OnPropertyChanged("VehicleModel", false);
                }
            }
        }

        /// <summary>
        /// Held as a string, so any text, including letters and spaces, is accepted without
        /// validation.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string DriverName
        {
            get
            {
                return this.driverName;
            }
            set
            {
                // No trimming is done, so a value differing only by a trailing space counts as a
                // change and notifies.
                if (this.driverName != value)
                {
                    this.driverName = value;
                    this.OnPropertyChanged("DriverName", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string Transmission
        {
            get
            {
                return this.transmission;
            }
            set
            {
                if (this.transmission != value)
                {
                    this.transmission = value;
                    this.OnPropertyChanged("Transmission", false);
                }
            }
        }

        /// <summary>
        /// Kept as free text rather than a number, so no unit or numeric format is enforced here.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string EngineSize
        {
            get
            {
                return this.engineSize;
            }
            set
            {
                if (this.engineSize != value)
                {
                    this.engineSize = value;
                    this.OnPropertyChanged("EngineSize", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("Power", false);
                }
            }
        }

        /// <summary>
        /// The front axle entries mix types. Brake, disc/drum and pads are free text, while the two
        /// weights below are doubles.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string FrontAxleBrake
        {
            get
            {
                return this.frontAxleBrake;
            }
            set
            {
                if (this.frontAxleBrake != value)
                {
                    this.frontAxleBrake = value;
                    this.OnPropertyChanged("FrontAxleBrake", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("FrontAxleDiscDrum", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("FrontAxlePads", false);
                }
            }
        }

        /// <summary>
        /// Double != is exact, so even a change of 0.0000001 notifies. The backing field starts at
        /// 0, so setting 0 on a new instance raises nothing.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double FrontAxleWeightUnladen
        {
            get
            {
                return this.frontAxleWeightUnladen;
            }
            set
            {
                if (this.frontAxleWeightUnladen != value)
                {
                    this.frontAxleWeightUnladen = value;
                    this.OnPropertyChanged("FrontAxleWeightUnladen", false);
                }
            }
        }

        /// <summary>
        /// Unladen and laden values are stored independently; nothing checks how one relates to the
        /// other.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double FrontAxleWeightLaden
        {
            get
            {
                return this.frontAxleWeightLaden;
            }
            set
            {
                if (this.frontAxleWeightLaden != value)
                {
                    this.frontAxleWeightLaden = value;
                    this.OnPropertyChanged("FrontAxleWeightLaden", false);
                }
            }
        }

        /// <summary>
        /// The rear axle entries mirror the front set name for name, each with its own backing
        /// field and notification string.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearAxleBrake", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearAxleDiscDrum", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearAxlePads", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double RearAxleWeightUnladen
        {
            get
            {
                return this.rearAxleWeightUnladen;
            }
            set
            {
                if (this.rearAxleWeightUnladen != value)
                {
                    this.rearAxleWeightUnladen = value;
                    this.OnPropertyChanged("RearAxleWeightUnladen", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double RearAxleWeightLaden
        {
            get
            {
                return this.rearAxleWeightLaden;
            }
            set
            {
                if (this.rearAxleWeightLaden != value)
                {
                    this.rearAxleWeightLaden = value;
                    this.OnPropertyChanged("RearAxleWeightLaden", false);
                }
            }
        }

        /// <summary>
        /// The tyre entries alternate front and rear for each attribute instead of grouping by
        /// axle. Each still passes its own name to OnPropertyChanged.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string FrontTyreMake
        {
            get
            {
                return this.frontTyreMake;
            }
            set
            {
                if (this.frontTyreMake != value)
                {
                    this.frontTyreMake = value;
                    this.OnPropertyChanged("FrontTyreMake", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearTyreMake", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("FrontTyreDimensions", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearTyreDimensions", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearTyreModel", false);
                }
            }
        }

        /// <summary>
        /// No range check is applied, so zero or negative pressures are stored and notified like
        /// any other value.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double FrontTyrePressureUnladen
        {
            get
            {
                return this.frontTyrePressureUnladen;
            }
            set
            {
                if (this.frontTyrePressureUnladen != value)
                {
                    this.frontTyrePressureUnladen = value;
                    this.OnPropertyChanged("FrontTyrePressureUnladen", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double RearTyrePressureUnladen
        {
            get
            {
                return this.rearTyrePressureUnladen;
            }
            set
            {
                if (this.rearTyrePressureUnladen != value)
                {
                    this.rearTyrePressureUnladen = value;
                    this.OnPropertyChanged("RearTyrePressureUnladen", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double FrontTyrePressureLaden
        {
            get
            {
                return this.frontTyrePressureLaden;
            }
            set
            {
                if (this.frontTyrePressureLaden != value)
                {
                    this.frontTyrePressureLaden = value;
                    this.OnPropertyChanged("FrontTyrePressureLaden", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double RearTyrePressureLaden
        {
            get
            {
                return this.rearTyrePressureLaden;
            }
            set
            {
                if (this.rearTyrePressureLaden != value)
                {
                    this.rearTyrePressureLaden = value;
                    this.OnPropertyChanged("RearTyrePressureLaden", false);
                }
            }
        }

        /// <summary>
        /// Wheel material and dimensions are free-text strings, one per axle.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("FrontWheelMaterial", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearWheelMaterial", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("FrontWheelDimensions", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RearWheelDimensions", false);
                }
            }
        }

        /// <summary>
        /// The backing field is spelled absesc in lower case, while the notification string keeps
        /// the property's capitalised name, as the name match requires.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string ABSESCManufacturer
        {
            get
            {
                return this.absescManufacturer;
            }
            set
            {
                if (this.absescManufacturer != value)
                {
                    this.absescManufacturer = value;
                    this.OnPropertyChanged("ABSESCManufacturer", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("ABSESCModel", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("ABSESCHardwareSoftware", false);
                }
            }
        }

        /// <summary>
        /// Test track and facility begin the test-condition entries, which run to the end of the
        /// property list.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public string TestTrack
        {
            get
            {
                return this.testTrack;
            }
            set
            {
                if (this.testTrack != value)
                {
                    this.testTrack = value;
                    this.OnPropertyChanged("TestTrack", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
        /// Free text of any length, stored exactly as given.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("Comments", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
                    this.OnPropertyChanged("RoadType", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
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
        /// NaN never equals itself, so assigning double.NaN while the field already holds NaN
        /// passes the != test and notifies on every assignment.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double Temperature
        {
            get
            {
                return this.temperature;
            }
            set
            {
                if (this.temperature != value)
                {
                    this.temperature = value;
                    this.OnPropertyChanged("Temperature", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double TrackTemperature
        {
            get
            {
                return this.trackTemperature;
            }
            set
            {
                if (this.trackTemperature != value)
                {
                    this.trackTemperature = value;
                    this.OnPropertyChanged("TrackTemperature", false);
                }
            }
        }

        /// <summary>
        /// No clamp to 0–100 is applied; any double, including values above 100, is stored.
        /// </summary>
        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double Humidity
        {
            get
            {
                return this.humidity;
            }
            set
            {
                if (this.humidity != value)
                {
                    this.humidity = value;
                    this.OnPropertyChanged("Humidity", false);
                }
            }
        }

        [Melmevo.VBOXTestSuite.PluginBase.SessionData(false)]
        public double WindSpeed
        {
            get
            {
                return this.windSpeed;
            }
            set
            {
                if (this.windSpeed != value)
                {
                    this.windSpeed = value;
                    this.OnPropertyChanged("WindSpeed", false);
                }
            }
        }

        /// <summary>
        /// The backing fields have no initialisers, so strings start null and doubles start 0 until
        /// a setter runs. Writing a field directly bypasses the setter and so raises no change
        /// notification.
        /// </summary>
        private string vehicleModel;
        private string vehicleNumber;
        private string driverName;
        private string transmission;
        private string engineSize;
        private string power;

        /// <summary>
        /// The front and rear axle groups each keep the same order: brake, disc/drum and pads, then
        /// unladen and laden weight.
        /// </summary>
        private string frontAxleBrake;
        private string frontAxleDiscDrum;
        private string frontAxlePads;
        private double frontAxleWeightUnladen;
        private double frontAxleWeightLaden;

        private string rearAxleBrake;
        private string rearAxleDiscDrum;
        private string rearAxlePads;
        private double rearAxleWeightUnladen;
        private double rearAxleWeightLaden;

        /// <summary>
        /// Tyre fields follow the same front/rear alternation as their properties.
        /// </summary>
        private string frontTyreMake;
        private string rearTyreMake;
        private string frontTyreDimensions;
        private string rearTyreDimensions;
        private string frontTyreModel;
        private string rearTyreModel;
        private double frontTyrePressureUnladen;
        private double rearTyrePressureUnladen;
        private double frontTyrePressureLaden;
        private double rearTyrePressureLaden;

        private string frontWheelMaterial;
        private string rearWheelMaterial;
        private string frontWheelDimensions;
        private string rearWheelDimensions;

        /// <summary>
        /// These fields back the three ABS/ESC description properties.
        /// </summary>
        private string absescManufacturer;
        private string absescModel;
        private string absescHardwareSoftware;

        /// <summary>
        /// The test-condition text fields come first, followed by the four numeric condition
        /// values.
        /// </summary>
        private string testTrack;
        private string testFacility;
        private string comments;
        private string roadType;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        private double windSpeed;
    }
}
