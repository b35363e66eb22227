/*
 * Holds the vehicle, brake, tyre, wheel, ABS/ESC and test-condition values for a completed brake
 * test, each exposed as a property that stores the value and raises a change notification with its
 * own name only when the new value differs from the stored one. Every settable property is marked
 * SessionData with serialise set to false. Two values are read-only and derived from the start and
 * end temperatures: AverageTemperature is their midpoint, and PFCActCalculated puts that midpoint
 * into a cubic polynomial. NumberOfTabs overrides a base member with a fixed count.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// Data that is present the Session Data Tab for a completed test.
    /// </summary>
    public class J2909BrakeTestSessionData : PluginBase.SessionDataBase
    {
        /// <summary>
        /// Backing fields for the notifying properties below; the string fields start as null and
        /// the double fields as 0 until a setter assigns them.
        /// </summary>
        private string vehicleModel;
        private string vehicleNumber;
        /// <summary>
        /// Stored as a double, so the setter's inequality check is an exact comparison: 1500.0 and
        /// 1500.0000001 count as different and raise a notification.
        /// </summary>
        private double vehicleWeight;
        private string driverName;
        private string transmission;
        private string engineSize;
        private string power;
        private string frontAxleBrake;
        private string frontAxleDiscDrum;
        private string frontAxlePads;
        private string rearAxleBrake;
        private string rearAxleDiscDrum;
        private string rearAxlePads;
        private string frontTyreMake;
        private string rearTyreMake;
        private string frontTyreDimensions;
        private string rearTyreDimensions;
        private string frontTyreModel;
        private string rearTyreModel;
        /// <summary>
        /// Front and rear pressures are held separately as doubles; no unit is attached here, so
        /// callers must agree on one.
        /// </summary>
        private double frontTyrePressure;
        private double rearTyrePressure;
        private string frontLeftSerialNo;
        private string frontRightSerialNo;
        private string rearLeftSerialNo;
        private string rearRightSerialNo;
        private string frontLeftBatchNo;
        private string frontRightBatchNo;
        private string rearLeftBatchNo;
        private string rearRightBatchNo;
        private string frontWheelMaterial;
        private string rearWheelMaterial;
        private string frontWheelDimensions;
        private string rearWheelDimensions;
        private string absescManufacturer;
        private string absescModel;
        private string absescHardwareSoftware;
        private string testNo;
        private string testTrack;
        private string testFacility;
        private string testRequestor;
        private string comments;
        private string roadType;
        private string weather;
        /// <summary>
        /// Start and end temperatures are the only inputs to AverageTemperature and
        /// PFCActCalculated; both left at 0 makes PFCActCalculated return NaN.
        /// </summary>
        private double startTemperature;
        private double endTemperature;
        /// <summary>
        /// Ambient temperature is stored on its own and plays no part in the average or in
        /// PFCActCalculated.
        /// </summary>
        private double ambientTemperature;
        private double surfaceFriction;
        private double humidity;
        private double windSpeed;
        /// <summary>
        /// Entered value kept apart from PFCActCalculated; nothing in this class copies the
        /// computed value into this field or compares the two.
        /// </summary>
        private double pfcAct;
        private double pfcSpec;

        /// <summary>
        /// Each setter compares before assigning, so setting the same value again raises no event.
        /// For strings the operator compares contents, so an equal but separate string instance is
        /// also ignored.
        /// </summary>
        [SessionData(serialise: false)]
        public string VehicleModel { get => this.vehicleModel; set { if (this.vehicleModel != value) { this.vehicleModel = value; this.OnPropertyChanged("VehicleModel"); } } }

        [SessionData(serialise: false)]
        public string VehicleNumber { get => this.vehicleNumber; set { if (this.vehicleNumber != value) { this.vehicleNumber = value; this.OnPropertyChanged("VehicleNumber"); } } }

        [SessionData(serialise: false)]
        public double VehicleWeight { get => this.vehicleWeight; set { if (this.vehicleWeight != value) { this.vehicleWeight = value; this.OnPropertyChanged("VehicleWeight"); } } }

        [SessionData(serialise: false)]
        public string DriverName { get => this.driverName; set { if (this.driverName != value) { this.driverName = value; this.OnPropertyChanged("DriverName"); } } }

        [SessionData(serialise: false)]
        public string Transmission { get => this.transmission; set { if (this.transmission != value) { this.transmission = value; this.OnPropertyChanged("Transmission"); } } }

        [SessionData(serialise: false)]
        public string EngineSize { get => this.engineSize; set { if (this.engineSize != value) { this.engineSize = value; this.OnPropertyChanged("EngineSize"); } } }

        [SessionData(serialise: false)]
        public string Power { get => this.power; set { if (this.power != value) { this.power = value; this.OnPropertyChanged("Power"); } } }

        [SessionData(serialise: false)]
        public string FrontAxleBrake { get => this.frontAxleBrake; set { if (this.frontAxleBrake != value) { this.frontAxleBrake = value; this.OnPropertyChanged("FrontAxleBrake"); } } }

        [SessionData(serialise: false)]
        public string FrontAxleDiscDrum { get => this.frontAxleDiscDrum; set { if (this.frontAxleDiscDrum != value) { this.frontAxleDiscDrum = value; this.OnPropertyChanged("FrontAxleDiscDrum"); } } }

        [SessionData(serialise: false)]
        public string FrontAxlePads { get => this.frontAxlePads; set { if (this.frontAxlePads != value) { this.frontAxlePads = value; this.OnPropertyChanged("FrontAxlePads"); } } }

        [SessionData(serialise: false)]
        public string RearAxleBrake { get => this.rearAxleBrake; set { if (this.rearAxleBrake != value) { this.rearAxleBrake = value; this.OnPropertyChanged("RearAxleBrake"); } } }

        [SessionData(serialise: false)]
        public string RearAxleDiscDrum { get => this.rearAxleDiscDrum; set { if (this.rearAxleDiscDrum != value) { this.rearAxleDiscDrum = value; this.OnPropertyChanged("RearAxleDiscDrum"); } } }

        [SessionData(serialise: false)]
        public string RearAxlePads { get => this.rearAxlePads; set { if (this.rearAxlePads != value) { this.rearAxlePads = value; this.OnPropertyChanged("RearAxlePads"); } } }

        [SessionData(serialise: false)]
        public string FrontTyreMake { get => this.frontTyreMake; set { if (this.frontTyreMake != value) { this.frontTyreMake = value; this.OnPropertyChanged("FrontTyreMake"); } } }

        [SessionData(serialise: false)]
        public string RearTyreMake { get => this.rearTyreMake; set { if (this.rearTyreMake != value) { this.rearTyreMake = value; this.OnPropertyChanged("RearTyreMake"); } } }

        [SessionData(serialise: false)]
        public string FrontTyreDimensions { get => this.frontTyreDimensions; set { if (this.frontTyreDimensions != value) { this.frontTyreDimensions = value; this.OnPropertyChanged("FrontTyreDimensions"); } } }

        [SessionData(serialise: false)]
        public string RearTyreDimensions { get => this.rearTyreDimensions; set { if (this.rearTyreDimensions != value) { this.rearTyreDimensions = value; this.OnPropertyChanged("RearTyreDimensions"); } } }

        [SessionData(serialise: false)]
        public string FrontTyreModel { get => this.frontTyreModel; set { if (this.frontTyreModel != value) { this.frontTyreModel = value; this.OnPropertyChanged("FrontTyreModel"); } } }

        [SessionData(serialise: false)]
        public string RearTyreModel { get => this.rearTyreModel; set { if (this.rearTyreModel != value) { this.rearTyreModel = value; this.OnPropertyChanged("RearTyreModel"); } } }

        /// <summary>
        /// Same pattern for a double: assigning NaN raises a notification every time, because NaN
        /// never equals itself and the inequality check is therefore always true.
        /// </summary>
        [SessionData(serialise: false)]
        public double FrontTyrePressure { get => this.frontTyrePressure; set { if (this.frontTyrePressure != value) { this.frontTyrePressure = value; this.OnPropertyChanged("FrontTyrePressure"); } } }

        [SessionData(serialise: false)]
        public double RearTyrePressure { get => this.rearTyrePressure; set { if (this.rearTyrePressure != value) { this.rearTyrePressure = value; this.OnPropertyChanged("RearTyrePressure"); } } }

        [SessionData(serialise: false)]
        public string FrontLeftSerialNo { get => this.frontLeftSerialNo; set { if (this.frontLeftSerialNo != value) { this.frontLeftSerialNo = value; this.OnPropertyChanged("FrontLeftSerialNo"); } } }

        [SessionData(serialise: false)]
        public string FrontRightSerialNo { get => this.frontRightSerialNo; set { if (this.frontRightSerialNo != value) { this.frontRightSerialNo = value; this.OnPropertyChanged("FrontRightSerialNo"); } } }

        [SessionData(serialise: false)]
        public string RearLeftSerialNo { get => this.rearLeftSerialNo; set { if (this.rearLeftSerialNo != value) { this.rearLeftSerialNo = value; this.OnPropertyChanged("RearLeftSerialNo"); } } }

        [SessionData(serialise: false)]
        public string RearRightSerialNo { get => this.rearRightSerialNo; set { if (this.rearRightSerialNo != value) { this.rearRightSerialNo = value; this.OnPropertyChanged("RearRightSerialNo"); } } }

        [SessionData(serialise: false)]
        public string FrontLeftBatchNo { get => this.frontLeftBatchNo; set { if (this.frontLeftBatchNo != value) { this.frontLeftBatchNo = value; this.OnPropertyChanged("FrontLeftBatchNo"); } } }

        [SessionData(serialise: false)]
        public string FrontRightBatchNo { get => this.frontRightBatchNo; set { if (this.frontRightBatchNo != value) { this.frontRightBatchNo = value; this.OnPropertyChanged("FrontRightBatchNo"); } } }

        [SessionData(serialise: false)]
        public string RearLeftBatchNo { get => this.rearLeftBatchNo; set { if (this.rearLeftBatchNo != value) { this.rearLeftBatchNo = value; this.OnPropertyChanged("RearLeftBatchNo"); } } }

        [SessionData(serialise: false)]
        public string RearRightBatchNo { get => this.rearRightBatchNo; set { if (this.rearRightBatchNo != value) { this.rearRightBatchNo = value; this.OnPropertyChanged("RearRightBatchNo"); } } }

        [SessionData(serialise: false)]
        public string FrontWheelMaterial { get => this.frontWheelMaterial; set { if (this.frontWheelMaterial != value) { this.frontWheelMaterial = value; this.OnPropertyChanged("FrontWheelMaterial"); } } }

        [SessionData(serialise: false)]
        public string RearWheelMaterial { get => this.rearWheelMaterial; set { if (this.rearWheelMaterial != value) { this.rearWheelMaterial = value; this.OnPropertyChanged("RearWheelMaterial"); } } }

        [SessionData(serialise: false)]
        public string FrontWheelDimensions { get => this.frontWheelDimensions; set { if (this.frontWheelDimensions != value) { this.frontWheelDimensions = value; this.OnPropertyChanged("FrontWheelDimensions"); } } }

        [SessionData(serialise: false)]
        public string RearWheelDimensions { get => this.rearWheelDimensions; set { if (this.rearWheelDimensions != value) { this.rearWheelDimensions = value; this.OnPropertyChanged("RearWheelDimensions"); } } }

        /// <summary>
        /// Three strings that describe the ABS/ESC unit, stored and notified exactly like the
        /// vehicle fields above.
        /// </summary>
        [SessionData(serialise: false)]
        public string ABSESCManufacturer { get => this.absescManufacturer; set { if (this.absescManufacturer != value) { this.absescManufacturer = value; this.OnPropertyChanged("ABSESCManufacturer"); } } }

        [SessionData(serialise: false)]
        public string ABSESCModel { get => this.absescModel; set { if (this.absescModel != value) { this.absescModel = value; this.OnPropertyChanged("ABSESCModel"); } } }

        [SessionData(serialise: false)]
        public string ABSESCHardwareSoftware { get => this.absescHardwareSoftware; set { if (this.absescHardwareSoftware != value) { this.absescHardwareSoftware = value; this.OnPropertyChanged("ABSESCHardwareSoftware"); } } }

        /// <summary>
        /// Test identity fields are free text with no format check, so an empty string and null are
        /// both accepted and are distinct values for the inequality check.
        /// </summary>
        [SessionData(serialise: false)]
        public string TestNo { get => this.testNo; set { if (this.testNo != value) { this.testNo = value; this.OnPropertyChanged("TestNo"); } } }

        [SessionData(serialise: false)]
        public string TestTrack { get => this.testTrack; set { if (this.testTrack != value) { this.testTrack = value; this.OnPropertyChanged("TestTrack"); } } }

        [SessionData(serialise: false)]
        public string TestFacility { get => this.testFacility; set { if (this.testFacility != value) { this.testFacility = value; this.OnPropertyChanged("TestFacility"); } } }

        [SessionData(serialise: false)]
        public string TestRequestor { get => this.testRequestor; set { if (this.testRequestor != value) { this.testRequestor = value; this.OnPropertyChanged("TestRequestor"); } } }

        [SessionData(serialise: false)]
        public string Comments { get => this.comments; set { if (this.comments != value) { this.comments = value; this.OnPropertyChanged("Comments"); } } }

        [SessionData(serialise: false)]
        public string RoadType { get => this.roadType; set { if (this.roadType != value) { this.roadType = value; this.OnPropertyChanged("RoadType"); } } }

        [SessionData(serialise: false)]
        public string Weather { get => this.weather; set { if (this.weather != value) { this.weather = value; this.OnPropertyChanged("Weather"); } } }

        /// <summary>
        /// Changing this value also changes AverageTemperature and PFCActCalculated, but only
        /// "StartTemperature" is raised; anything bound to the derived values has to be refreshed
        /// some other way.
        /// </summary>
        [SessionData(serialise: false)]
        public double StartTemperature { get => this.startTemperature; set { if (this.startTemperature != value) { this.startTemperature = value; this.OnPropertyChanged("StartTemperature"); } } }

        /// <summary>
        /// Same as StartTemperature: the notification names only "EndTemperature", not the derived
        /// values that depend on it.
        /// </summary>
        [SessionData(serialise: false)]
        public double EndTemperature { get => this.endTemperature; set { if (this.endTemperature != value) { this.endTemperature = value; this.OnPropertyChanged("EndTemperature"); } } }

        /// <summary>
        /// Simple midpoint of the two stored temperatures, read from the fields on every call with
        /// no caching. For example, start 40 and end 60 give (40 + 60) / 2 = 50. With one side
        /// unset at 0, start 0 and end 80 give 40.
        /// </summary>
        public double AverageTemperature => (this.startTemperature + this.endTemperature) / 2;

        [SessionData(serialise: false)]
        public double AmbientTemperature { get => this.ambientTemperature; set { if (this.ambientTemperature != value) { this.ambientTemperature = value; this.OnPropertyChanged("AmbientTemperature"); } } }

        /// <summary>
        /// Surface friction, humidity and wind speed are plain stored doubles with no range checks,
        /// so negative or out-of-scale values are kept as given.
        /// </summary>
        [SessionData(serialise: false)]
        public double SurfaceFriction { get => this.surfaceFriction; set { if (this.surfaceFriction != value) { this.surfaceFriction = value; this.OnPropertyChanged("SurfaceFriction"); } } }

        [SessionData(serialise: false)]
        public double Humidity { get => this.humidity; set { if (this.humidity != value) { this.humidity = value; this.OnPropertyChanged("Humidity"); } } }

        [SessionData(serialise: false)]
        public double WindSpeed { get => this.windSpeed; set { if (this.windSpeed != value) { this.windSpeed = value; this.OnPropertyChanged("WindSpeed"); } } }

        /// <summary>
        /// Entered value, separate from PFCActCalculated below.
        /// </summary>
        [SessionData(serialise: false)]
        public double PFCAct { get => this.pfcAct; set { if (this.pfcAct != value) { this.pfcAct = value; this.OnPropertyChanged("PFCAct"); } } }

        /// <summary>
        /// Recomputed from the current temperatures on every read. It is not stored and raises no
        /// notification of its own.
        /// </summary>
        public double PFCActCalculated
        {
            get
            {
                // An OR is used, so a single nonzero temperature is enough to compute a result;
                // the other side still counts as 0 in the average rather than being skipped. A
                // real reading of exactly 0 on both sides cannot be told apart from missing data
                // and falls through to NaN.
                if ((this.StartTemperature != 0) || (this.EndTemperature != 0))
                {
                    // Reads the property rather than the fields, so the value is the same midpoint
                    // shown by AverageTemperature.
                    var temp = this.AverageTemperature;

                    // Cubic in the average temperature, evaluated with Math.Pow. At an average of
                    // 0 it returns the constant 0.9852362928. At 50 the terms are -0.01845,
                    // +0.07703625 and -0.118376935, giving about 0.9254, so the value falls as
                    // temperature rises over this range.
                    return -0.0000001476 * Math.Pow(temp, 3) + 0.0000308145 * Math.Pow(temp, 2) - 0.0023675387 * temp + 0.9852362928;
                }

                // NaN marks "no temperatures entered". It spreads through any arithmetic and
                // compares false with everything, so consumers must test it with double.IsNaN.
                return double.NaN;
            }
        }

        /// <summary>
        /// Specified value stored next to the entered PFCAct; this class neither compares nor
        /// checks the two.
        /// </summary>
        [SessionData(serialise: false)]
        public double PFCSpec { get => this.pfcSpec; set { if (this.pfcSpec != value) { this.pfcSpec = value; this.OnPropertyChanged("PFCSpec"); } } }

        /// <summary>
        /// Overrides a nullable base member with a constant, so this session data always reports 5
        /// tabs and never returns null.
        /// </summary>
        protected override int? NumberOfTabs
        {
            get
            {
                return 5;
            }
        }
    }
}
