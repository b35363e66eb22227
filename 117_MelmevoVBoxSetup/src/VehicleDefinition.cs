/*
 * Keeps one vehicle's test settings as bindable properties for the setup wizard, and copies, loads
 * and saves them. Speeds, distances and pressures are held in km/h, metres and psi and converted
 * to the shared Units object's current units on each get and set, so on a unit change the
 * constructor's handler only re-raises names or rescales tolerances. ReadXml keeps linked requests
 * only as name strings; SetRequest must then be called with the known requests to resolve them.
 * WriteXml saves those names with obd_ or broadcast_ prefixes, and two SetCentrelineTestType
 * methods keep the drift flags and CentrelineTestType in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public partial class VehicleDefinition : BasePropertyChanged, ICloneable, IXmlSerializable
    {
        /// <summary>
        /// Request names taken from the XML attributes by ReadXml, possibly carrying an obd_ or
        /// broadcast_ prefix, kept until SetRequest matches them against a request collection.
        /// Clone does not copy these strings.
        /// </summary>
        private string _brkPdl;
        private string _fl;
        private string _fr;
        private string _hndBrk;
        private string _ign;
        private string _lightOff;
        private string _lightOn;
        private string _powerBackDoorClearCalibration;
        private string _powerBackDoorMonitorCalibration;
        private string _powerBackDoorOpenClosedCalibration;
        private string _powerBackDoorVerifyClearCalibration;
        private string _rl;
        private string _rpm;
        private string _rr;
        private string _strAng;
        private string _tranOff;
        private string _tranOn;
        /// <summary>
        /// Shared unit settings supplied by the caller. Every unit-aware getter and setter reads
        /// its SpeedUnits, DistanceUnits or PressureUnits at call time, and the constructor
        /// subscribes to its PropertyChanged. Clone passes the same object on, so copies follow the
        /// same unit changes.
        /// </summary>
        private Units _units;
        private string _volt;
        private string _vSpd;

        /// <summary>
        /// Battery voltages carry no unit conversion; their setters only pass the value through
        /// Maths.Round with precision 3.
        /// </summary>
        private double batteryVoltageMaximum;
        private double batteryVoltageMinimum;
        /// <summary>
        /// Each RequestDefinition field stays null until it is assigned directly, copied by Clone,
        /// or resolved by SetRequest from the names saved by ReadXml.
        /// </summary>
        private RequestDefinition batteryVoltageTest;
        /// <summary>
        /// Speed limits in this block are stored in km/h, rounded with precision 4, and shown in
        /// user speed units through their properties.
        /// </summary>
        private double brakeLowerSpeedLimit;
        private RequestDefinition brakePedalTest;
        /// <summary>
        /// Stored in metres and exposed in user distance units by BrakeRequiredDistance.
        /// </summary>
        private double brakeRequiredDistance;
        private double brakeRequiredSpeed;
        private double brakeUpperSpeedLimit;
        /// <summary>
        /// The enabled flags default to true, and ReadXml also falls back to true when an attribute
        /// is missing, so a new vehicle or one loaded without these attributes has each test
        /// switched on. Some of them are further gated on SubType by their getters.
        /// </summary>
        private bool brakeTestEnabled = true;
        private bool calculateLocalHeading;
        /// <summary>
        /// Drift distances in metres; ReadXml makes the negative and right-hand variants fall back
        /// to other drift values when their attributes are absent.
        /// </summary>
        private double centrelineDrift;
        private double centrelineDriftNegative;
        /// <summary>
        /// The first interference value is kept in km/h and the second in seconds; the km/h one is
        /// capped in its getter according to ConfigType.
        /// </summary>
        private double centreLineDriverInterferenceValue1_kmh;
        private double centreLineDriverInterferenceValue2_seconds;
        /// <summary>
        /// Default of 10, which ReadXml restores when the attribute is absent or unparsable.
        /// </summary>
        private double centrelineHeadingRateOfChangeTolerance = 10;
        private double centrelineInitialDeviationTolerance;
        /// <summary>
        /// ToleranceValue fields are created on first use by their getters, so reading one of these
        /// properties returns an instance unless null was assigned through its setter.
        /// </summary>
        private ToleranceValue centrelineInitialHeading;
        private ToleranceValue centrelineInitialSpeed;
        /// <summary>
        /// Lateral speeds in km/h. ReadXml stores them as absolute values and falls back to 38
        /// km/h.
        /// </summary>
        private double centrelineLateralSpeed;
        private double centrelineLateralSpeedNegative;
        private double centrelineRightHandDrift;
        private double centrelineRightHandDriftNegative;
        private ToleranceValue centrelineRightHandInitialHeading;
        private double centrelineRightHandLateralSpeed;
        private double centrelineRightHandLateralSpeedNegative;
        private ToleranceValue centrelineSteeringAngle;
        private bool centrelineTestEnabled = true;
        /// <summary>
        /// The four clear-vision angles and the two steering-rate values are stored and shown with
        /// no unit conversion or rounding.
        /// </summary>
        private double clearVisionCvAngleLeftHandDriveNegative;
        private double clearVisionCvAngleLeftHandDrivePositive;
        private double clearVisionCvAngleRightHandDriveNegative;
        private double clearVisionCvAngleRightHandDrivePositive;
        /// <summary>
        /// Stored in metres and, unlike most distance fields, written to XML straight from this
        /// field instead of through the user-unit getter.
        /// </summary>
        private double clearVisionStandardDeviationTolerance;
        private double clearVisionSteeringAngleSensorRateOfChangeDetectionTime;
        private double clearVisionSteeringAngleSensorRateOfChangeLimit;
        private bool clearVisionTestEnabled = true;
        /// <summary>
        /// The two drift flags encode CentrelineTestType; their defaults here (false) and below
        /// (true) are the pair that maps to DrifttestPass, the type the constructor sets.
        /// </summary>
        private bool driftFailLateralSpeedPass = false;
        private bool driftPassLateralSpeedFail = true;
        /// <summary>
        /// Difference tolerances in psi, shown in user pressure units.
        /// </summary>
        private double frontDifferenceTolerance;
        private RequestDefinition frontLeftTyrePressureTest;
        private RequestDefinition frontRightTyrePressureTest;
        private ToleranceValue frontTyrePressure;
        private RequestDefinition handbrakeTest;
        private RequestDefinition headlightsOffTest;
        private RequestDefinition headlightsOnTest;
        private RequestDefinition ignitionTest;
        /// <summary>
        /// Defaults to false, and ReadXml resets it to false when the attribute is missing or not a
        /// valid bool.
        /// </summary>
        private bool isRightHandDrive = false;
        private double lowerSpeedLimit;
        private string name;
        /// <summary>
        /// Raw flag; the PowerBackDoorCalibrationEnabled getter also requires SubType 0 before
        /// reporting it.
        /// </summary>
        private bool powerBackDoorCalibrationEnabled = true;
        private RequestDefinition powerBackDoorClearCalibration;
        private RequestDefinition powerBackDoorMonitorCalibration;
        private RequestDefinition powerBackDoorOpenClosedState;
        private RequestDefinition powerBackDoorVerifyClearCalibration;
        private double rearDifferenceTolerance;
        private RequestDefinition rearLeftTyrePressureTest;
        private RequestDefinition rearRightTyrePressureTest;
        private ToleranceValue rearTyrePressure;
        private double requiredBatteryVoltage;
        private double requiredSpeed;
        private RequestDefinition rpmTest;
        /// <summary>
        /// Defaults to Can. Decides which of the two mask arrays ReadXml fills and WriteXml saves.
        /// </summary>
        private VinMaskType selectedMaskType = VinMaskType.Can;
        private ToleranceValue steeringAngleSensorLimit;
        private RequestDefinition steeringAngleTest;
        private bool speedoTestEnabled = true;
        private RequestDefinition transitModeDisableTest;

        private RequestDefinition transitModeEnableTest;

        private bool tyrePressureTestEnabled = true;

        private double upperSpeedLimit;

        /// <summary>
        /// Lazily created as 23 bytes; filled by ReadXml when SelectedMaskType is BarCode and saved
        /// by WriteXml for any type other than Can.
        /// </summary>
        private byte[] vehicleIdentificationNumberBarCodeMask;

        /// <summary>
        /// Lazily created as 17 bytes; ReadXml fills it for Can and any other type that is not
        /// BarCode.
        /// </summary>
        private byte[] vehicleIdentificationNumberMask;

        private RequestDefinition vehicleSpeedTest;
        private bool vehicleSupportsNonDefaultDrive = false;

        /// <summary>
        /// Six evenly spaced check points in metres, rebuilt each time CentrelineTestDistance is
        /// set.
        /// </summary>
        private ObservableCollection<double> centrelineTestCheckDistance;
        /// <summary>
        /// Stored in metres; read from and written to XML only when ConfigType is "JP".
        /// </summary>
        private double centrelineTestDistanceMetres;
        private double centrelineTestPreStartDistance;
        /// <summary>
        /// Gate definition created lazily; its element is written only for JP configurations.
        /// </summary>
        private VirtualGateDefinition centrelineTestSplit;

        /// <summary>
        /// Creates a vehicle bound to a shared Units object. SubType gates several enabled flags
        /// (only 0 leaves them visible), and ConfigType "JP" turns on the centreline distance and
        /// gate fields and raises the interference cap.
        /// </summary>
        public VehicleDefinition(Units units, byte subType, string configType)
        {
            this.ConfigType = configType;
            this._units = units;
            this.SubType = subType;
            //  Default Setting
            CentrelineTestType = CentrelineTestType.DrifttestPass;

            // The getter creates the gate on first access, and the gate is then passed to its own
            // SetSplitPoint, so the gate exists from construction on.
            this.CentrelineTestSplit.SetSplitPoint(this.CentrelineTestSplit);
            // The handler closes over this instance, so the Units object keeps a reference to each
            // vehicle built with it, clones included. Stored values never change here: getters
            // convert on every read, so only notifications or tolerance scales need updating.
            this._units.PropertyChanged += (s, e) =>
            {
                // Pressure tolerance values carry their own Scale instead of converting in a
                // getter, so the new psi-to-user factor is pushed into both.
                if (e.PropertyName == "PressureUnits")
                {
                    this.FrontTyrePressure.Scale = GpsUnitsConverter.PressurePsiToUserUnitsScale(this._units.PressureUnits);
                    this.RearTyrePressure.Scale = GpsUnitsConverter.PressurePsiToUserUnitsScale(this._units.PressureUnits);
                }
                else if (e.PropertyName == "SpeedUnits")
                {
                    // The initial-speed tolerance is rescaled the same way, then each speed
                    // property whose getter converts from km/h is re-announced so bound views
                    // reread it in the new units.
                    this.CentrelineInitialSpeed.Scale = GpsUnitsConverter.SpeedKmhToUserUnitsScale(this._units.SpeedUnits);
                    this.RaisePropertyChanged("CentrelineLateralSpeed");
                    this.RaisePropertyChanged("CentrelineLateralSpeedNegative");
                    this.RaisePropertyChanged("CentrelineRightHandLateralSpeed");
                    this.RaisePropertyChanged("CentrelineRightHandLateralSpeedNegative");
                    this.RaisePropertyChanged("CentreLineDriverInterferenceValueKmh");
                    this.RaisePropertyChanged("UpperSpeedLimit");
                    this.RaisePropertyChanged("LowerSpeedLimit");
                    this.RaisePropertyChanged("RequiredSpeed");
                    this.RaisePropertyChanged("BrakeUpperSpeedLimit");
                    this.RaisePropertyChanged("BrakeLowerSpeedLimit");
                    this.RaisePropertyChanged("BrakeRequiredSpeed");
                }
                else if (e.PropertyName == "DistanceUnits")
                {
                    // These three distance properties are re-announced so bindings reread them in
                    // the new distance units.
                    this.RaisePropertyChanged("BrakeRequiredDistance");
                    this.RaisePropertyChanged("ClearVisionStandardDeviationTolerance");
                    this.RaisePropertyChanged("CentrelineInitialDeviationTolerance");
                }
            };
        }
        /// <summary>
        /// Set only in the constructor; compared against "JP" by the interference getter, Clone,
        /// ReadXml and WriteXml.
        /// </summary>
        private string ConfigType { get; set; }

        /// <summary>
        ///     Gets the available mask types.
        /// </summary>
        public ReadOnlyCollection<VinMaskType> AvailableMaskTypes
        {
            // Builds a new read-only list on each call holding every VinMaskType value, in the
            // order Enum.GetValues returns them, which is sorted by underlying value.
            get
            {
                var list = new List<VinMaskType>();
                foreach (VinMaskType item in Enum.GetValues(typeof(VinMaskType)))
                {
                    list.Add(item);
                }
                return new ReadOnlyCollection<VinMaskType>(list);
            }
        }
        /// <summary>
        ///     Gets or sets the BatteryVoltageMaximum value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double BatteryVoltageMaximum
        {
            get
            {
                return this.batteryVoltageMaximum;
            }

            set
            {
                // Rounded with precision 3 before storing; voltages get no unit conversion.
                this.batteryVoltageMaximum = Melmevo.Core.Maths.Round(value, 3u);
                this.RaisePropertyChanged("BatteryVoltageMaximum");
            }
        }

        /// <summary>
        ///     Gets or sets the BatteryVoltageMinimum value..
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double BatteryVoltageMinimum
        {
            get
            {
                return this.batteryVoltageMinimum;
            }

            set
            {
                this.batteryVoltageMinimum = Melmevo.Core.Maths.Round(value, 3u);
                this.RaisePropertyChanged("BatteryVoltageMinimum");
            }
        }

        /// <summary>
        ///     Gets or sets the battery voltage test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition BatteryVoltageTest
        {
            get
            {
                return this.batteryVoltageTest;
            }

            set
            {
                this.batteryVoltageTest = value;
                this.RaisePropertyChanged("BatteryVoltageTest");
            }
        }

        /// <summary>
        ///     Gets or sets the brake lower speed limit value in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double BrakeLowerSpeedLimit
        {
            get
            {
                // Converts the stored km/h value to the current user speed unit and rounds it with
                // precision 3. The same read pattern applies to each speed property in this class.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.brakeLowerSpeedLimit, this._units.SpeedUnits), 3u);
            }

            set
            {
                // Converts the entered user-unit value back to km/h and rounds it with precision
                // 4, one more than the getter uses, before storing.
                this.brakeLowerSpeedLimit = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("BrakeLowerSpeedLimit");
            }
        }

        /// <summary>
        ///     Gets or sets the brake pedal test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition BrakePedalTest
        {
            get
            {
                return this.brakePedalTest;
            }

            set
            {
                this.brakePedalTest = value;
                this.RaisePropertyChanged("BrakePedalTest");
            }
        }

        /// <summary>
        ///     Gets or sets the brake required distance in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double BrakeRequiredDistance
        {
            get
            {
                // Same pattern for distances: metres are stored and converted with the current
                // DistanceUnits on every read.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.brakeRequiredDistance, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.brakeRequiredDistance = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("BrakeRequiredDistance");
            }
        }

        /// <summary>
        ///     Gets or sets the required brake speed in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double BrakeRequiredSpeed
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.brakeRequiredSpeed, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.brakeRequiredSpeed = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("BrakeRequiredSpeed");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether brake test enabled.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool BrakeTestEnabled
        {
            get
            {
                // Reports false whenever SubType is not 0, whatever the stored flag. WriteXml
                // writes this gated value, so saving a vehicle with a non-zero SubType records
                // false.
                return (this.SubType == 0) && this.brakeTestEnabled;
            }

            set
            {
                // The setter stores the raw flag, so setting true on a vehicle with a non-zero
                // SubType still reads back false.
                this.brakeTestEnabled = value;
                this.RaisePropertyChanged("BrakeTestEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets the brake required upper speed limit value in specified speed units.
        ///     Used by the Vehicle Setup Wizard.
        /// </summary>
        public double BrakeUpperSpeedLimit
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.brakeUpperSpeedLimit, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.brakeUpperSpeedLimit = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("BrakeUpperSpeedLimit");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether calculate local heading.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool CalculateLocalHeading
        {
            get
            {
                return this.calculateLocalHeading;
            }

            set
            {
                this.calculateLocalHeading = value;
                this.RaisePropertyChanged("CalculateLocalHeading");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline drift in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineDrift
        {
            get
            {
                // Stored in metres and rounded like the speed values. ReadXml feeds it the
                // absolute attribute value, so it is non-negative after loading.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineDrift, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineDrift = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineDrift");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline drift negative in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineDriftNegative
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineDriftNegative, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineDriftNegative = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineDriftNegative");
            }
        }

        /// <summary>
        ///     Gets or sets CentreLineDriverInterferenceValue1_kmh in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentreLineDriverInterferenceValueKmh
        {
            get
            {
                // Converts the stored km/h value to user units, rounded with precision 3.
                double min = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.centreLineDriverInterferenceValue1_kmh, this._units.SpeedUnits), 3u);
                // The cap is 20 when ConfigType is exactly "JP" and 10 otherwise; string.Equals is
                // case-sensitive and treats a null ConfigType as not JP. The cap is compared with
                // the already converted user-unit value.
                double jpMax = string.Equals("JP", ConfigType) ? 20 : 10;
                // Returns the smaller of the two. Example: a stored 15 with km/h as the user unit
                // reads as 15 for JP and 10 otherwise; Clone and WriteXml read through this
                // getter, so they carry the capped value.
                return min < jpMax ? min : jpMax;
            }

            set
            {
                // The setter applies no cap; the stored value may exceed it and only the getter
                // limits what is reported.
                this.centreLineDriverInterferenceValue1_kmh = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("CentreLineDriverInterferenceValueKmh");
            }
        }

        /// <summary>
        ///     Gets or sets CentreLineDriverInterferenceValue2_Seconds in secons(s).
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentreLineDriverInterferenceValueSeconds
        {
            get
            {
                // Seconds get no unit conversion; both get and set round with precision 3.
                return Melmevo.Core.Maths.Round(this.centreLineDriverInterferenceValue2_seconds, 3u);
            }

            set
            {
                this.centreLineDriverInterferenceValue2_seconds = Melmevo.Core.Maths.Round(value, 3u);
                this.RaisePropertyChanged("CentreLineDriverInterferenceValueSeconds");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline initial deviation tolerance in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineInitialDeviationTolerance
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineInitialDeviationTolerance, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineInitialDeviationTolerance = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineInitialDeviationTolerance");
            }
        }

        /// <summary>
        ///     Gets or sets Centreline Heading Rate Of Change Tolerance in degrees per second.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineHeadingRateOfChangeTolerance
        {
            get
            {
                // Degrees per second, held without conversion or rounding.
                return this.centrelineHeadingRateOfChangeTolerance;
            }

            set
            {
                this.centrelineHeadingRateOfChangeTolerance = value;
                this.RaisePropertyChanged("CentrelineHeadingRateOfChangeTolerance");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline initial heading tolerance value.
        ///     Used by the Vehicle Setup Wizard.
        /// </summary>
        public ToleranceValue CentrelineInitialHeading
        {
            get
            {
                // Creates and keeps an empty ToleranceValue on first access; ReadToleranceValue
                // writes into the instance returned here, so the object must exist before loading.
                return this.centrelineInitialHeading ?? (this.centrelineInitialHeading = new ToleranceValue());
            }

            set
            {
                this.centrelineInitialHeading = value;
                this.RaisePropertyChanged("CentrelineInitialHeading");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline initial speed tolerance value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue CentrelineInitialSpeed
        {
            get
            {
                // Its Scale is set from the current speed units by ReadXml and by the
                // constructor's SpeedUnits handler, not here.
                return this.centrelineInitialSpeed ?? (this.centrelineInitialSpeed = new ToleranceValue());
            }

            set
            {
                this.centrelineInitialSpeed = value;
                this.RaisePropertyChanged("CentrelineInitialSpeed");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline lateral speed in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineLateralSpeed
        {
            get
            {
                // Lateral speed limit kept in km/h and re-announced by the SpeedUnits handler.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.centrelineLateralSpeed, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.centrelineLateralSpeed = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("CentrelineLateralSpeed");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline lateral speed Negative in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineLateralSpeedNegative
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.centrelineLateralSpeedNegative, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.centrelineLateralSpeedNegative = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("CentrelineLateralSpeedNegative");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline right hand drift in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineRightHandDrift
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineRightHandDrift, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineRightHandDrift = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineRightHandDrift");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline right hand drift negative in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineRightHandDriftNegative
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineRightHandDriftNegative, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineRightHandDriftNegative = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineRightHandDriftNegative");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline right hand initial heading tolerance value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue CentrelineRightHandInitialHeading
        {
            get
            {
                // Same lazy creation; the right-hand heading is saved and loaded under its own XML
                // element.
                return this.centrelineRightHandInitialHeading ?? (this.centrelineRightHandInitialHeading = new ToleranceValue());
            }

            set
            {
                this.centrelineRightHandInitialHeading = value;
                this.RaisePropertyChanged("CentrelineRightHandInitialHeading");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline right hand lateral speed in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineRightHandLateralSpeed
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.centrelineRightHandLateralSpeed, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.centrelineRightHandLateralSpeed = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("CentrelineRightHandLateralSpeed");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline right hand lateral speed negative in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineRightHandLateralSpeedNegative
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.centrelineRightHandLateralSpeedNegative, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.centrelineRightHandLateralSpeedNegative = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("CentrelineRightHandLateralSpeedNegative");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline steering angle tolerance value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue CentrelineSteeringAngle
        {
            get
            {
                return this.centrelineSteeringAngle ?? (this.centrelineSteeringAngle = new ToleranceValue());
            }

            set
            {
                this.centrelineSteeringAngle = value;
                this.RaisePropertyChanged("CentrelineSteeringAngle");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether centreline test enabled.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool CentrelineTestEnabled
        {
            get
            {
                return this.centrelineTestEnabled;
            }

            set
            {
                this.centrelineTestEnabled = value;
                this.RaisePropertyChanged("CentrelineTestEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision cv angle left hand drive negative.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionCvAngleLeftHandDriveNegative
        {
            get
            {
                // Raw value; Clone copies the field directly and ReadXml leaves it unchanged when
                // the attribute is missing.
                return this.clearVisionCvAngleLeftHandDriveNegative;
            }

            set
            {
                this.clearVisionCvAngleLeftHandDriveNegative = value;
                this.RaisePropertyChanged("ClearVisionCvAngleLeftHandDriveNegative");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision cv angle left hand drive positive.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionCvAngleLeftHandDrivePositive
        {
            get
            {
                return this.clearVisionCvAngleLeftHandDrivePositive;
            }

            set
            {
                this.clearVisionCvAngleLeftHandDrivePositive = value;
                this.RaisePropertyChanged("ClearVisionCvAngleLeftHandDrivePositive");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision cv angle right hand drive negative.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionCvAngleRightHandDriveNegative
        {
            get
            {
                return this.clearVisionCvAngleRightHandDriveNegative;
            }

            set
            {
                this.clearVisionCvAngleRightHandDriveNegative = value;
                this.RaisePropertyChanged("ClearVisionCvAngleRightHandDriveNegative");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision cv angle right hand drive positive.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionCvAngleRightHandDrivePositive
        {
            get
            {
                return this.clearVisionCvAngleRightHandDrivePositive;
            }

            set
            {
                this.clearVisionCvAngleRightHandDrivePositive = value;
                this.RaisePropertyChanged("ClearVisionCvAngleRightHandDrivePositive");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision standard deviation tolerance in specified distance units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionStandardDeviationTolerance
        {
            get
            {
                // Converts the stored metres value to user distance units; WriteXml bypasses this
                // getter and saves the metres value.
                return Melmevo.Core.Maths.Round(
                    GpsUnitsConverter.DistanceMetresToUserUnits(this.clearVisionStandardDeviationTolerance, this._units.DistanceUnits),
                    3u);
            }

            set
            {
                this.clearVisionStandardDeviationTolerance = Melmevo.Core.Maths.Round(
                    GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits),
                    4u);
                this.RaisePropertyChanged("ClearVisionStandardDeviationTolerance");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision steering angle rate of change detection time.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionSteeringAngleSensorRateOfChangeDetectionTime
        {
            get
            {
                // No rounding or conversion; saved and loaded under the attribute name
                // SensorAngleSensorRateOfChangeDetectionTime.
                return this.clearVisionSteeringAngleSensorRateOfChangeDetectionTime;
            }

            set
            {
                this.clearVisionSteeringAngleSensorRateOfChangeDetectionTime = value;
                this.RaisePropertyChanged("ClearVisionSteeringAngleSensorRateOfChangeDetectionTime");
            }
        }

        /// <summary>
        ///     Gets or sets the clear vision steering angle sensor rate of change limit.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double ClearVisionSteeringAngleSensorRateOfChangeLimit
        {
            get
            {
                return this.clearVisionSteeringAngleSensorRateOfChangeLimit;
            }

            set
            {
                this.clearVisionSteeringAngleSensorRateOfChangeLimit = value;
                this.RaisePropertyChanged("ClearVisionSteeringAngleSensorRateOfChangeLimit");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether clear vision test enabled.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool ClearVisionTestEnabled
        {
            get
            {
                // Not gated by SubType, unlike the speedo, brake and back-door flags.
                return this.clearVisionTestEnabled;
            }

            set
            {
                this.clearVisionTestEnabled = value;
                this.RaisePropertyChanged("ClearVisionTestEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether drift fail lateral speed pass.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool DriftFailLateralSpeedPass
        {
            get
            {
                return this.driftFailLateralSpeedPass;
            }

            set
            {
                // Setting either drift flag recomputes CentrelineTestType from both current flags;
                // changing both takes two sets, and the type is final only after the second.
                this.driftFailLateralSpeedPass = value;
                this.RaisePropertyChanged("DriftFailLateralSpeedPass");
                // Example: with DriftPassLateralSpeedFail true, setting this to true gives
                // DrifttestFailLateralSpeedPass, and setting it back to false gives DrifttestPass.
                // CentrelineTestType itself raises no notification.
                this.CentrelineTestType = this.SetCentrelineTestType(this.DriftPassLateralSpeedFail, this.DriftFailLateralSpeedPass);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether drift pass lateral speed fail.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool DriftPassLateralSpeedFail
        {
            get
            {
                return this.driftPassLateralSpeedFail;
            }

            set
            {
                // Example: setting this to false while DriftFailLateralSpeedPass is false gives
                // DrifttestFail; with that flag true it gives DrifttestPassLateralSpeedFail.
                this.driftPassLateralSpeedFail = value;
                this.RaisePropertyChanged("DriftPassLateralSpeedFail");
                this.CentrelineTestType = this.SetCentrelineTestType(this.DriftPassLateralSpeedFail, this.DriftFailLateralSpeedPass);
            }
        }

        /// <summary>
        ///     Gets or sets the FrontDifferceTolerance in specified pressure units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double FrontDifferenceTolerance
        {
            get
            {
                // Stored in psi and converted to user pressure units in the getter, rather than
                // through a Scale as the tyre pressure tolerance values are.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.PressurePsiToUserUnits(this.frontDifferenceTolerance, this._units.PressureUnits), 3u);
            }

            set
            {
                this.frontDifferenceTolerance = Melmevo.Core.Maths.Round(GpsUnitsConverter.PressureUserUnitsToPsi(value, this._units.PressureUnits), 4u);
                this.RaisePropertyChanged("FrontDifferenceTolerance");
            }
        }

        /// <summary>
        ///     Gets or sets the front left tire pressure test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition FrontLeftTyrePressureTest
        {
            get
            {
                // Request slots hold whatever RequestDefinition subtype was assigned; Clone copies
                // only the Broadcast and Obd subtypes, and WriteXml picks the name prefix from the
                // subtype.
                return this.frontLeftTyrePressureTest;
            }

            set
            {
                this.frontLeftTyrePressureTest = value;
                this.RaisePropertyChanged("FrontLeftTyrePressureTest");
            }
        }

        /// <summary>
        ///     Gets or sets the front right tire pressure test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition FrontRightTyrePressureTest
        {
            get
            {
                return this.frontRightTyrePressureTest;
            }

            set
            {
                this.frontRightTyrePressureTest = value;
                this.RaisePropertyChanged("FrontRightTyrePressureTest");
            }
        }

        /// <summary>
        ///     Gets or sets the front tire preassure tolerance value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue FrontTyrePressure
        {
            get
            {
                // Its Scale is updated by the constructor's PressureUnits handler and set again by
                // ReadXml.
                return this.frontTyrePressure ?? (this.frontTyrePressure = new ToleranceValue());
            }

            set
            {
                this.frontTyrePressure = value;
                this.RaisePropertyChanged("FrontTyrePressure");
            }
        }

        /// <summary>
        ///     Gets or sets the handbarke test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition HandbrakeTest
        {
            get
            {
                return this.handbrakeTest;
            }

            set
            {
                this.handbrakeTest = value;
                this.RaisePropertyChanged("HandbrakeTest");
            }
        }

        /// <summary>
        ///     Gets or sets the headlights off test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition HeadlightsOffTest
        {
            get
            {
                return this.headlightsOffTest;
            }

            set
            {
                this.headlightsOffTest = value;
                this.RaisePropertyChanged("HeadlightsOffTest");
            }
        }

        /// <summary>
        ///     Gets or sets the headlights on test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition HeadlightsOnTest
        {
            get
            {
                return this.headlightsOnTest;
            }

            set
            {
                this.headlightsOnTest = value;
                this.RaisePropertyChanged("HeadlightsOnTest");
            }
        }

        /// <summary>
        ///     Gets or sets the ignition test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition IgnitionTest
        {
            get
            {
                return this.ignitionTest;
            }

            set
            {
                this.ignitionTest = value;
                this.RaisePropertyChanged("IgnitionTest");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the vehicle is a right hand drive.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool IsRightHandDrive
        {
            get
            {
                // Plain flag with no SubType gate; ReadXml sets it to false when the attribute is
                // missing.
                return this.isRightHandDrive;
            }

            set
            {
                this.isRightHandDrive = value;
                this.RaisePropertyChanged("IsRightHandDrive");
            }
        }

        /// <summary>
        ///     Gets or sets the lower speed limit in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double LowerSpeedLimit
        {
            get
            {
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.lowerSpeedLimit, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.lowerSpeedLimit = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("LowerSpeedLimit");
            }
        }

        /// <summary>
        ///     Gets or sets the name of the vehicle.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public string Name
        {
            get
            {
                // ReadXml assigns an empty string when the Name attribute is missing.
                return this.name;
            }

            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether power back door calibration.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool PowerBackDoorCalibrationEnabled
        {
            get
            {
                // Same SubType gate as BrakeTestEnabled: only SubType 0 reports the stored flag.
                return (this.SubType == 0)
                    && this.powerBackDoorCalibrationEnabled;
            }

            set
            {
                this.powerBackDoorCalibrationEnabled = value;
                this.RaisePropertyChanged("PowerBackDoorCalibrationEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets PowerBackDoorClearCalibration.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition PowerBackDoorClearCalibration
        {
            get
            {
                // For the four back-door slots Clone copies only ObdRequestDefinition values.
                return this.powerBackDoorClearCalibration;
            }

            set
            {
                this.powerBackDoorClearCalibration = value;
                this.RaisePropertyChanged("PowerBackDoorClearCalibration");
            }
        }

        /// <summary>
        ///     Gets or sets the PowerBackDoorMonitorCalibrationTest.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition PowerBackDoorMonitorCalibration
        {
            get
            {
                return this.powerBackDoorMonitorCalibration;
            }

            set
            {
                this.powerBackDoorMonitorCalibration = value;
                this.RaisePropertyChanged("PowerBackDoorMonitorCalibration");
            }
        }

        /// <summary>
        ///     Gets or sets the PowerBackDoorOpenClosedState.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition PowerBackDoorOpenClosedState
        {
            get
            {
                return this.powerBackDoorOpenClosedState;
            }

            set
            {
                this.powerBackDoorOpenClosedState = value;
                this.RaisePropertyChanged("PowerBackDoorOpenClosedState");
            }
        }

        /// <summary>
        ///     Gets or sets the PowerBackDoorVerifyClearCalibrationTest.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition PowerBackDoorVerifyClearCalibration
        {
            get
            {
                return this.powerBackDoorVerifyClearCalibration;
            }

            set
            {
                this.powerBackDoorVerifyClearCalibration = value;
                this.RaisePropertyChanged("PowerBackDoorVerifyClearCalibration");
            }
        }

        /// <summary>
        ///     Gets or sets the RearDifferceTolerance in specified pressure units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double RearDifferenceTolerance
        {
            get
            {
                // Rear counterpart of FrontDifferenceTolerance, stored in psi and converted on
                // read.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.PressurePsiToUserUnits(this.rearDifferenceTolerance, this._units.PressureUnits), 3u);
            }

            set
            {
                this.rearDifferenceTolerance = Melmevo.Core.Maths.Round(GpsUnitsConverter.PressureUserUnitsToPsi(value, this._units.PressureUnits), 4u);
                this.RaisePropertyChanged("RearDifferenceTolerance");
            }
        }

        /// <summary>
        ///     Gets or sets the rear left tire pressure test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition RearLeftTyrePressureTest
        {
            get
            {
                return this.rearLeftTyrePressureTest;
            }

            set
            {
                this.rearLeftTyrePressureTest = value;
                this.RaisePropertyChanged("RearLeftTyrePressureTest");
            }
        }

        /// <summary>
        ///     Gets or sets the rear right tire pressure test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition RearRightTyrePressureTest
        {
            get
            {
                return this.rearRightTyrePressureTest;
            }

            set
            {
                this.rearRightTyrePressureTest = value;
                this.RaisePropertyChanged("RearRightTyrePressureTest");
            }
        }

        /// <summary>
        ///     Gets or sets the rear tire preassure tolerance value.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue RearTyrePressure
        {
            get
            {
                // Also rescaled by the constructor's PressureUnits handler.
                return this.rearTyrePressure ?? (this.rearTyrePressure = new ToleranceValue());
            }
            set
            {
                this.rearTyrePressure = value;
                this.RaisePropertyChanged("RearTyrePressure");
            }
        }

        /// <summary>
        ///     Gets or sets the required battery voltage.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double RequiredBatteryVoltage
        {
            get
            {
                // The getter returns the stored value directly; only the setter rounds, with
                // precision 3.
                return this.requiredBatteryVoltage;
            }

            set
            {
                this.requiredBatteryVoltage = Melmevo.Core.Maths.Round(value, 3u);
                this.RaisePropertyChanged("RequiredBatteryVoltage");
            }
        }

        /// <summary>
        ///     Gets or sets the required speed in specified speed units.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double RequiredSpeed
        {
            get
            {
                // ReadXml falls back to 40 km/h, converted to user units, when this attribute is
                // missing.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.requiredSpeed, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.requiredSpeed = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("RequiredSpeed");
            }
        }

        /// <summary>
        ///     Gets or sets the RPM test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition RpmTest
        {
            get
            {
                return this.rpmTest;
            }

            set
            {
                this.rpmTest = value;
                this.RaisePropertyChanged("RpmTest");
            }
        }

        /// <summary>
        ///     Gets or sets the selected mask type.
        /// </summary>
        public VinMaskType SelectedMaskType
        {
            get
            {
                // Changing the type leaves both mask arrays as they are; it only changes which one
                // WriteXml saves and which one a later ReadXml fills.
                return this.selectedMaskType;
            }

            set
            {
                this.selectedMaskType = value;
                this.RaisePropertyChanged("SelectedMaskType");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether speedo test enabled.
        ///     Used by this Vehicle Setup Wizard
        /// </summary>
        public bool SpeedoTestEnabled
        {
            get
            {
                // Gated on SubType 0 like the brake flag.
                return (this.SubType == 0) && this.speedoTestEnabled;
            }

            set
            {
                this.speedoTestEnabled = value;
                this.RaisePropertyChanged("SpeedoTestEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets the steering angle sensor limit.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ToleranceValue SteeringAngleSensorLimit
        {
            get
            {
                // Saved and loaded under the XML element name SteeringAngle.
                return this.steeringAngleSensorLimit ?? (this.steeringAngleSensorLimit = new ToleranceValue());
            }

            set
            {
                this.steeringAngleSensorLimit = value;
                this.RaisePropertyChanged("SteeringAngleSensorLimit");
            }
        }

        /// <summary>
        ///     Gets or sets the steering angle test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition SteeringAngleTest
        {
            get
            {
                return this.steeringAngleTest;
            }

            set
            {
                this.steeringAngleTest = value;
                this.RaisePropertyChanged("SteeringAngleTest");
            }
        }


        /// <summary>
        ///     Gets or sets the transitModeDisableTest.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition TransitModeDisableTest
        {
            get
            {
                return this.transitModeDisableTest;
            }

            set
            {
                this.transitModeDisableTest = value;
                this.RaisePropertyChanged("TransitModeDisableTest");
            }
        }

        /// <summary>
        ///     Gets or sets the transitModeEnableTest.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition TransitModeEnableTest
        {
            get
            {
                return this.transitModeEnableTest;
            }

            set
            {
                this.transitModeEnableTest = value;
                this.RaisePropertyChanged("TransitModeEnableTest");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether tyre pressure test enabled.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool TyrePressureTestEnabled
        {
            get
            {
                // Not SubType-gated; ReadXml restores true when the attribute is missing.
                return this.tyrePressureTestEnabled;
            }

            set
            {
                this.tyrePressureTestEnabled = value;
                this.RaisePropertyChanged("TyrePressureTestEnabled");
            }
        }

        /// <summary>
        ///     Gets or sets the UpperSpeedLimit.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double UpperSpeedLimit
        {
            get
            {
                // Upper bound of the speed window; ReadXml falls back to 38 km/h in user units
                // when it is missing.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedKmhToUserUnits(this.upperSpeedLimit, this._units.SpeedUnits), 3u);
            }

            set
            {
                this.upperSpeedLimit = Melmevo.Core.Maths.Round(GpsUnitsConverter.SpeedUserUnitsToKmh(value, this._units.SpeedUnits), 4u);
                this.RaisePropertyChanged("UpperSpeedLimit");
            }
        }

        /// <summary>
        ///     Gets or sets the vehicle identification number bar-code mask.
        /// </summary>
        public byte[] VehicleIdentificationNumberBarCodeMask
        {
            get
            {
                // Created on first access with the 23-byte length that ReadXml fills for BarCode
                // and Clone copies into.
                return this.vehicleIdentificationNumberBarCodeMask ?? (this.vehicleIdentificationNumberBarCodeMask = new byte[23]);
            }

            set
            {
                // Any length is accepted; WriteXml writes every entry of whatever array is held
                // here.
                this.vehicleIdentificationNumberBarCodeMask = value;
                this.RaisePropertyChanged("VehicleIdentificationNumberBarCodeMask");
            }
        }
        /// <summary>
        ///     Gets or sets the vehicle identification number mask.
        /// </summary>
        public byte[] VehicleIdentificationNumberMask
        {
            get
            {
                // Lazily 17 bytes; ReadXml replaces it with a fresh zeroed 17-byte array before
                // parsing.
                return this.vehicleIdentificationNumberMask ?? (this.vehicleIdentificationNumberMask = new byte[17]);
            }

            set
            {
                this.vehicleIdentificationNumberMask = value;
                this.RaisePropertyChanged("VehicleIdentificationNumberMask");
            }
        }

        /// <summary>
        ///     Gets or sets the vehicle speed test.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public RequestDefinition VehicleSpeedTest
        {
            get
            {
                return this.vehicleSpeedTest;
            }

            set
            {
                this.vehicleSpeedTest = value;
                this.RaisePropertyChanged("VehicleSpeedTest");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether vehicle supports non default drive.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public bool VehicleSupportsNonDefaultDrive
        {
            get
            {
                return this.vehicleSupportsNonDefaultDrive;
            }

            set
            {
                this.vehicleSupportsNonDefaultDrive = value;
                this.RaisePropertyChanged("VehicleSupportsNonDefaultDrive");
            }
        }

        /// <summary>
        /// Derived from the two drift flags and updated whenever either changes or
        /// SetCentrelineTestType runs; it raises no change notification of its own.
        /// </summary>
        internal CentrelineTestType CentrelineTestType { get; set; }

        /// <summary>
        /// Fixed by the constructor; any value other than 0 makes the speedo, brake and back-door
        /// enabled getters return false.
        /// </summary>
        private byte SubType { get; set; }

        /// <summary>
        ///     Gets or sets the centreline test check distance.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public ObservableCollection<double> CentrelineTestCheckDistance
        {
            get
            {
                // Lazily created; its contents are replaced by the CentrelineTestDistance setter.
                return this.centrelineTestCheckDistance ?? (this.centrelineTestCheckDistance = new ObservableCollection<double>());
            }

            set
            {
                this.centrelineTestCheckDistance = value;
                this.RaisePropertyChanged("CentrelineTestCheckDistance");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline test distance.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineTestDistance
        {
            get
            {
                // Shown in user distance units from the stored metres value.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineTestDistanceMetres, this._units.DistanceUnits), 3u);
            }

            set
            {
                // Stores in metres first, because the check points below are computed from the
                // metres value.
                this.centrelineTestDistanceMetres = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                // Clearing and re-adding keeps the same collection instance, so existing bindings
                // to it see the new points as collection changes.
                this.CentrelineTestCheckDistance.Clear();
                // Six points at i/6 of the distance: 120 m gives 20, 40, 60, 80, 100 and 120 m,
                // the last equal to the full distance. The points are in metres, not user units.
                for (var i = 1; i <= 6; i++)
                {
                    // The cast makes the division floating-point; integer i / 6 would give 0 for
                    // every i below 6.
                    this.CentrelineTestCheckDistance.Add((((double)i / 6) * this.centrelineTestDistanceMetres));
                }

                this.RaisePropertyChanged("CentrelineTestDistance");
            }
        }

        /// <summary>
        ///     Gets or sets the centreline test pre start distance.
        ///     Used by the Vehicle Setup Wizard
        /// </summary>
        public double CentrelineTestPreStartDistance
        {
            get
            {
                // Stored in metres; loaded and saved only for JP configurations.
                return Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.centrelineTestPreStartDistance, this._units.DistanceUnits), 3u);
            }

            set
            {
                this.centrelineTestPreStartDistance = Melmevo.Core.Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, this._units.DistanceUnits), 4u);
                this.RaisePropertyChanged("CentrelineTestPreStartDistance");
            }
        }
        /// <summary>
        ///     Gets or sets the split definitions  
        /// </summary>
        public VirtualGateDefinition CentrelineTestSplit
        {
            get
            {
                // Lazily created; the constructor reads it, so an instance exists from
                // construction on unless null is later assigned.
                return this.centrelineTestSplit ?? (this.centrelineTestSplit = new VirtualGateDefinition());
            }

            set
            {
                this.centrelineTestSplit = value;
                this.RaisePropertyChanged("CentrelineTestSplit");
            }
        }
        /// <summary>
        /// Builds a new vehicle with the same Units, SubType and ConfigType and copies settings
        /// member by member. Unit-aware values go through the public getters and setters, so they
        /// pass through user-unit conversion and both roundings; the enabled flags and some
        /// clear-vision and lateral-speed values are copied straight between fields. Request slots
        /// are cloned by concrete type, and the saved request name strings are not copied.
        /// </summary>
        public object Clone()
        {
            // Passing the same Units object also registers the constructor's unit-change handler
            // for the clone.
            var cloneVehicle = new VehicleDefinition(this._units, this.SubType, this.ConfigType);
            cloneVehicle.Name = this.Name;
            cloneVehicle.SelectedMaskType = this.selectedMaskType;

            // Each setter recomputes CentrelineTestType from both flags, so after the second
            // assignment the clone's type matches the source's.
            cloneVehicle.DriftPassLateralSpeedFail = this.DriftPassLateralSpeedFail;
            cloneVehicle.DriftFailLateralSpeedPass = this.DriftFailLateralSpeedPass;

            // Copied byte by byte into the clone's own lazily created 17-byte array, so the two
            // vehicles don't share mask storage. The source field is read directly, so an unset
            // source mask is skipped and the clone keeps zeros.
            if (this.vehicleIdentificationNumberMask != null)
            {
                for (int i = 0; i < this.vehicleIdentificationNumberMask.Length; i++)
                {
                    cloneVehicle.VehicleIdentificationNumberMask[i] = this.vehicleIdentificationNumberMask[i];
                }
            }

            // Same element-by-element copy for the 23-byte bar-code mask.
            if (this.vehicleIdentificationNumberBarCodeMask != null)
            {
                for (int i = 0; i < this.vehicleIdentificationNumberBarCodeMask.Length; i++)
                {
                    cloneVehicle.VehicleIdentificationNumberBarCodeMask[i] = this.vehicleIdentificationNumberBarCodeMask[i];
                }
            }

            // Each tolerance value is copied through its own Clone method instead of being
            // assigned.
            if (this.FrontTyrePressure != null)
            {
                cloneVehicle.FrontTyrePressure = (ToleranceValue)this.FrontTyrePressure.Clone();
            }

            cloneVehicle.FrontDifferenceTolerance = this.FrontDifferenceTolerance;

            if (this.RearTyrePressure != null)
            {
                cloneVehicle.RearTyrePressure = (ToleranceValue)this.RearTyrePressure.Clone();
            }

            cloneVehicle.RearDifferenceTolerance = this.RearDifferenceTolerance;

            if (this.CentrelineInitialSpeed != null)
            {
                // The speed tolerance uses a Clone overload that takes the current speed units.
                cloneVehicle.CentrelineInitialSpeed = (ToleranceValue)this.CentrelineInitialSpeed.Clone(this._units.SpeedUnits);
            }

            if (this.CentrelineInitialHeading != null)
            {
                cloneVehicle.CentrelineInitialHeading = (ToleranceValue)this.CentrelineInitialHeading.Clone();
            }

            if (this.CentrelineRightHandInitialHeading != null)
            {
                cloneVehicle.CentrelineRightHandInitialHeading = (ToleranceValue)this.CentrelineRightHandInitialHeading.Clone();
            }

            // Distance values pass through the user-unit getter and setter, so the clone holds
            // them as rounded in the current distance units.
            cloneVehicle.CalculateLocalHeading = this.CalculateLocalHeading;
            cloneVehicle.CentrelineDrift = this.CentrelineDrift;
            cloneVehicle.CentrelineDriftNegative = this.CentrelineDriftNegative;
            cloneVehicle.CentrelineRightHandDrift = this.CentrelineRightHandDrift;
            cloneVehicle.CentrelineRightHandDriftNegative = this.CentrelineRightHandDriftNegative;
            cloneVehicle.CentrelineInitialDeviationTolerance = this.CentrelineInitialDeviationTolerance;
            cloneVehicle.CentrelineHeadingRateOfChangeTolerance = this.CentrelineHeadingRateOfChangeTolerance;

            // The centreline distances and gate are carried over only for JP configurations, the
            // same condition ReadXml and WriteXml use; the gate object is assigned, not cloned.
            if (this.ConfigType == "JP")
            {
                cloneVehicle.CentrelineTestDistance = this.CentrelineTestDistance;
                cloneVehicle.CentrelineTestPreStartDistance = this.CentrelineTestPreStartDistance;
                cloneVehicle.CentrelineTestSplit = this.CentrelineTestSplit;
            }          

            if (this.SteeringAngleSensorLimit != null)
            {
                cloneVehicle.SteeringAngleSensorLimit = (ToleranceValue)this.SteeringAngleSensorLimit.Clone();
            }

            if (this.CentrelineSteeringAngle != null)
            {
                cloneVehicle.CentrelineSteeringAngle = (ToleranceValue)this.CentrelineSteeringAngle.Clone();
            }

            // Read through the capped getter, so the clone stores at most 20 user units for JP or
            // 10 otherwise.
            cloneVehicle.CentreLineDriverInterferenceValueKmh = this.CentreLineDriverInterferenceValueKmh;
            cloneVehicle.CentreLineDriverInterferenceValueSeconds = this.CentreLineDriverInterferenceValueSeconds;

            cloneVehicle.CentrelineLateralSpeed = this.CentrelineLateralSpeed;
            // Negative lateral speeds are copied field to field in km/h, skipping conversion and
            // rounding, while the positive ones go through the properties.
            cloneVehicle.centrelineLateralSpeedNegative = this.centrelineLateralSpeedNegative;

            cloneVehicle.CentrelineRightHandLateralSpeed = this.CentrelineRightHandLateralSpeed;
            cloneVehicle.centrelineRightHandLateralSpeedNegative = this.centrelineRightHandLateralSpeedNegative;

            // Clear-vision values are written into the clone's fields, so no change notifications
            // are raised for them.
            cloneVehicle.clearVisionCvAngleLeftHandDriveNegative = this.ClearVisionCvAngleLeftHandDriveNegative;
            cloneVehicle.clearVisionCvAngleLeftHandDrivePositive = this.ClearVisionCvAngleLeftHandDrivePositive;
            cloneVehicle.clearVisionCvAngleRightHandDriveNegative = this.ClearVisionCvAngleRightHandDriveNegative;
            cloneVehicle.clearVisionCvAngleRightHandDrivePositive = this.ClearVisionCvAngleRightHandDrivePositive;


            cloneVehicle.clearVisionStandardDeviationTolerance = this.clearVisionStandardDeviationTolerance;
            cloneVehicle.clearVisionSteeringAngleSensorRateOfChangeDetectionTime = this.ClearVisionSteeringAngleSensorRateOfChangeDetectionTime;
            cloneVehicle.clearVisionSteeringAngleSensorRateOfChangeLimit = this.ClearVisionSteeringAngleSensorRateOfChangeLimit;
            // Enabled flags are copied from the backing fields, except ClearVisionTestEnabled,
            // which has no gate. Reading SpeedoTestEnabled, BrakeTestEnabled or
            // PowerBackDoorCalibrationEnabled through their properties would give false for a
            // non-zero SubType and lose the stored setting.
            cloneVehicle.clearVisionTestEnabled = this.ClearVisionTestEnabled;
            cloneVehicle.tyrePressureTestEnabled = this.tyrePressureTestEnabled;
            cloneVehicle.centrelineTestEnabled = this.centrelineTestEnabled;
            cloneVehicle.speedoTestEnabled = this.speedoTestEnabled;
            cloneVehicle.brakeTestEnabled = this.brakeTestEnabled;
            cloneVehicle.powerBackDoorCalibrationEnabled = this.powerBackDoorCalibrationEnabled;
            cloneVehicle.isRightHandDrive = this.isRightHandDrive;
            cloneVehicle.vehicleSupportsNonDefaultDrive = this.vehicleSupportsNonDefaultDrive;

            // Battery voltages pass through the setters' rounding again.
            cloneVehicle.RequiredBatteryVoltage = this.RequiredBatteryVoltage;
            cloneVehicle.BatteryVoltageMinimum = this.BatteryVoltageMinimum;
            cloneVehicle.BatteryVoltageMaximum = this.BatteryVoltageMaximum;

            // Speed limits go out through user units and back to km/h in the clone.
            cloneVehicle.UpperSpeedLimit = this.UpperSpeedLimit;
            cloneVehicle.LowerSpeedLimit = this.LowerSpeedLimit;
            cloneVehicle.RequiredSpeed = this.RequiredSpeed;
            cloneVehicle.BrakeUpperSpeedLimit = this.BrakeUpperSpeedLimit;
            cloneVehicle.BrakeLowerSpeedLimit = this.BrakeLowerSpeedLimit;
            cloneVehicle.BrakeRequiredSpeed = this.BrakeRequiredSpeed;
            cloneVehicle.BrakeRequiredDistance = this.BrakeRequiredDistance;

            // Each request is cloned according to its concrete type, testing
            // BroadcastRequestDefinition first and then ObdRequestDefinition. A null slot, or one
            // holding any other subtype, leaves the clone's slot null.
            if ((this.FrontLeftTyrePressureTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.FrontLeftTyrePressureTest = (BroadcastRequestDefinition)(this.FrontLeftTyrePressureTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.FrontLeftTyrePressureTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.FrontLeftTyrePressureTest = (ObdRequestDefinition)(this.FrontLeftTyrePressureTest as ObdRequestDefinition).Clone();
            }

            if ((this.FrontRightTyrePressureTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.FrontRightTyrePressureTest = (BroadcastRequestDefinition)(this.FrontRightTyrePressureTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.FrontRightTyrePressureTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.FrontRightTyrePressureTest = (ObdRequestDefinition)(this.FrontRightTyrePressureTest as ObdRequestDefinition).Clone();
            }

            if ((this.RearLeftTyrePressureTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.RearLeftTyrePressureTest = (BroadcastRequestDefinition)(this.RearLeftTyrePressureTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.RearLeftTyrePressureTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.RearLeftTyrePressureTest = (ObdRequestDefinition)(this.RearLeftTyrePressureTest as ObdRequestDefinition).Clone();
            }

            if ((this.RearRightTyrePressureTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.RearRightTyrePressureTest = (BroadcastRequestDefinition)(this.RearRightTyrePressureTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.RearRightTyrePressureTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.RearRightTyrePressureTest = (ObdRequestDefinition)(this.RearRightTyrePressureTest as ObdRequestDefinition).Clone();
            }

            if ((this.VehicleSpeedTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.VehicleSpeedTest = (BroadcastRequestDefinition)(this.VehicleSpeedTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.VehicleSpeedTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.VehicleSpeedTest = (ObdRequestDefinition)(this.VehicleSpeedTest as ObdRequestDefinition).Clone();
            }

            if ((this.RpmTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.RpmTest = (BroadcastRequestDefinition)(this.RpmTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.RpmTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.RpmTest = (ObdRequestDefinition)(this.RpmTest as ObdRequestDefinition).Clone();
            }

            if ((this.SteeringAngleTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.SteeringAngleTest = (BroadcastRequestDefinition)(this.SteeringAngleTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.SteeringAngleTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.SteeringAngleTest = (ObdRequestDefinition)(this.SteeringAngleTest as ObdRequestDefinition).Clone();
            }

            if ((this.BatteryVoltageTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.BatteryVoltageTest = (BroadcastRequestDefinition)(this.BatteryVoltageTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.BatteryVoltageTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.BatteryVoltageTest = (ObdRequestDefinition)(this.BatteryVoltageTest as ObdRequestDefinition).Clone();
            }

            if ((this.HandbrakeTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.HandbrakeTest = (BroadcastRequestDefinition)(this.HandbrakeTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.HandbrakeTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.HandbrakeTest = (ObdRequestDefinition)(this.HandbrakeTest as ObdRequestDefinition).Clone();
            }

            if ((this.BrakePedalTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.BrakePedalTest = (BroadcastRequestDefinition)(this.BrakePedalTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.BrakePedalTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.BrakePedalTest = (ObdRequestDefinition)(this.BrakePedalTest as ObdRequestDefinition).Clone();
            }

            if ((this.IgnitionTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.IgnitionTest = (BroadcastRequestDefinition)(this.IgnitionTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.IgnitionTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.IgnitionTest = (ObdRequestDefinition)(this.IgnitionTest as ObdRequestDefinition).Clone();
            }
            // Only the OBD form of the back door requests is copied.
            if ((this.PowerBackDoorOpenClosedState as ObdRequestDefinition) != null)
            {
                cloneVehicle.PowerBackDoorOpenClosedState = (ObdRequestDefinition)this.PowerBackDoorOpenClosedState.Clone();
            }

            if ((this.PowerBackDoorMonitorCalibration as ObdRequestDefinition) != null)
            {
                cloneVehicle.PowerBackDoorMonitorCalibration = (ObdRequestDefinition)this.PowerBackDoorMonitorCalibration.Clone();
            }

            if ((this.PowerBackDoorClearCalibration as ObdRequestDefinition) != null)
            {
                cloneVehicle.PowerBackDoorClearCalibration = (ObdRequestDefinition)this.PowerBackDoorClearCalibration.Clone();
            }

            if ((this.PowerBackDoorVerifyClearCalibration as ObdRequestDefinition) != null)
            {
                cloneVehicle.PowerBackDoorVerifyClearCalibration = (ObdRequestDefinition)this.PowerBackDoorVerifyClearCalibration.Clone();
            }

            if ((this.HeadlightsOnTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.HeadlightsOnTest = (BroadcastRequestDefinition)(this.HeadlightsOnTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.HeadlightsOnTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.HeadlightsOnTest = (ObdRequestDefinition)(this.HeadlightsOnTest as ObdRequestDefinition).Clone();
            }

            if ((this.HeadlightsOffTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.HeadlightsOffTest = (BroadcastRequestDefinition)(this.HeadlightsOffTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.HeadlightsOffTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.HeadlightsOffTest = (ObdRequestDefinition)(this.HeadlightsOffTest as ObdRequestDefinition).Clone();
            }

            if ((this.TransitModeEnableTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.TransitModeEnableTest = (BroadcastRequestDefinition)(this.TransitModeEnableTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.TransitModeEnableTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.TransitModeEnableTest = (ObdRequestDefinition)(this.TransitModeEnableTest as ObdRequestDefinition).Clone();
            }

            if ((this.TransitModeDisableTest as BroadcastRequestDefinition) != null)
            {
                cloneVehicle.TransitModeDisableTest = (BroadcastRequestDefinition)(this.TransitModeDisableTest as BroadcastRequestDefinition).Clone();
            }
            else if ((this.TransitModeDisableTest as ObdRequestDefinition) != null)
            {
                cloneVehicle.TransitModeDisableTest = (ObdRequestDefinition)(this.TransitModeDisableTest as ObdRequestDefinition).Clone();
            }

            // Returned as object to fit ICloneable; callers cast it back to VehicleDefinition.
            return cloneVehicle;
        }

        /// <summary>
        /// Returns null, which IXmlSerializable accepts when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Loads one vehicle element: attributes first, then, for a non-empty element, the VIN mask
        /// text and the tolerance and gate children, ending past the closing Vehicle tag. Numeric
        /// values are interpreted in the current user units, so a file must be read with the unit
        /// settings it was saved under. Request attributes are kept only as names for SetRequest.
        /// Several attributes are required and parsed with double.Parse, which throws when they are
        /// missing or malformed.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Skips whitespace, comments and processing instructions so GetAttribute works on the
            // vehicle element itself.
            reader.MoveToContent();

            this.Name = reader.GetAttribute("Name") ?? string.Empty;
            // Required: double.Parse throws ArgumentNullException if the attribute is absent and
            // FormatException if it is not a number.
            this.CentrelineDrift = double.Parse(reader.GetAttribute("CentrelineDrift"));
            // Kept as its absolute value; the abs is taken on the user-unit value read back
            // through the getter.
            this.CentrelineDrift = Math.Abs(this.CentrelineDrift);

            // Each optional drift is preloaded with its fallback before TryParse. Example: a file
            // with CentrelineDrift="-0.5" and no other drift attributes leaves all four drift
            // values at 0.5.
            this.CentrelineDriftNegative = this.CentrelineDrift;
            double tempValue;
            if (double.TryParse(reader.GetAttribute("CentrelineDriftNegative"), out tempValue))
            {
                this.CentrelineDriftNegative = Math.Abs(tempValue);
            }

            // Right-hand drift falls back to the left-hand positive drift.
            this.CentrelineRightHandDrift = this.CentrelineDrift;
            if (double.TryParse(reader.GetAttribute("CentrelineRightHandDrift"), out tempValue))
            {
                this.CentrelineRightHandDrift = Math.Abs(tempValue);
            }

            // Right-hand negative drift falls back to the left-hand negative drift, which may
            // itself have come from the file.
            this.CentrelineRightHandDriftNegative = this.CentrelineDriftNegative;
            if (double.TryParse(reader.GetAttribute("CentrelineRightHandDriftNegative"), out tempValue))
            {
                this.CentrelineRightHandDriftNegative = Math.Abs(tempValue);
            }

            // Required; the attribute is named CentrelineDeviationTolerance while the property is
            // CentrelineInitialDeviationTolerance, and WriteXml uses the same attribute name.
            this.CentrelineInitialDeviationTolerance = double.Parse(reader.GetAttribute("CentrelineDeviationTolerance"));

            // Unlike the required attributes, a missing or unparsable value here falls back to 10.
            if (double.TryParse(reader.GetAttribute("CentrelineHeadingRateOfChangeTolerance"), out tempValue))
                this.CentrelineHeadingRateOfChangeTolerance = tempValue;
            else
            {
                this.CentrelineHeadingRateOfChangeTolerance = 10; //Set default
            }

            // These two attributes are consulted only for JP configurations; elsewhere they are
            // ignored even if present, and a missing one leaves the previous value.
            if (this.ConfigType == "JP")
            {
                if (double.TryParse(reader.GetAttribute("CentrelineTestDistance"), out tempValue))
                    this.CentrelineTestDistance = tempValue;
                if (double.TryParse(reader.GetAttribute("CentrelineTestPreStartDistance"), out tempValue))
                    this.CentrelineTestPreStartDistance = tempValue;
            }

            // Required attributes, parsed with double.Parse.
            this.RequiredBatteryVoltage = double.Parse(reader.GetAttribute("RequiredBatteryVoltage"));
            this.BatteryVoltageMinimum = double.Parse(reader.GetAttribute("BatteryVoltageMinimum"));
            this.BatteryVoltageMaximum = double.Parse(reader.GetAttribute("BatteryVoltageMaximum"));
            // Request names are kept raw, null when absent, for SetRequest to resolve later.
            this._fl = reader.GetAttribute("FrontLeftTyrePressureTest");
            this._fr = reader.GetAttribute("FrontRightTyrePressureTest");
            this._rl = reader.GetAttribute("RearLeftTyrePressureTest");
            this._rr = reader.GetAttribute("RearRightTyrePressureTest");
            this._vSpd = reader.GetAttribute("VehicleSpeedTest");
            this._ign = reader.GetAttribute("IgnitionTest");
            this._hndBrk = reader.GetAttribute("HandbrakeTest");
            this._brkPdl = reader.GetAttribute("BrakePedalTest");
            this._rpm = reader.GetAttribute("RpmTest");
            this._strAng = reader.GetAttribute("SteeringAngleTest");
            this._volt = reader.GetAttribute("BatteryVoltageTest");
            this._lightOn = reader.GetAttribute("HeadlightsOnTest");
            this._lightOff = reader.GetAttribute("HeadlightsOffTest");
            this._tranOn = reader.GetAttribute("TransitModeEnableTest");
            this._tranOff = reader.GetAttribute("TransitModeDisableTest");

            // Also required; parsed in user pressure units and stored as psi.
            this.FrontDifferenceTolerance = double.Parse(reader.GetAttribute("FrontDifferenceTolerance"));
            this.RearDifferenceTolerance = double.Parse(reader.GetAttribute("RearDifferenceTolerance"));

      
            string strValue = string.Empty;
            // The interference values are optional and keep their previous values when missing or
            // unparsable.
            strValue = reader.GetAttribute("CentreLineDriverInterferenceValue1");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.CentreLineDriverInterferenceValueKmh = tempValue;
            }

            strValue = reader.GetAttribute("CentreLineDriverInterferenceValue2");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.CentreLineDriverInterferenceValueSeconds = tempValue;
            }

            // Each enabled flag falls back to true when missing or not a valid bool; bool.TryParse
            // accepts "True" or "False" in any letter case.
            strValue = reader.GetAttribute("TyrePressureTestEnabled");
            bool tempBool;
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.TyrePressureTestEnabled = tempBool;
            }
            else
            {
                this.TyrePressureTestEnabled = true;
            }

            strValue = reader.GetAttribute("ClearVisionTestEnabled");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.ClearVisionTestEnabled = tempBool;
            }
            else
            {
                this.ClearVisionTestEnabled = true;
            }

            strValue = reader.GetAttribute("CentrelineTestEnabled");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.CentrelineTestEnabled = tempBool;
            }
            else
            {
                this.CentrelineTestEnabled = true;
            }

            strValue = reader.GetAttribute("SpeedoTestEnabled");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.SpeedoTestEnabled = tempBool;
            }
            else
            {
                this.SpeedoTestEnabled = true;
            }

            // The setter stores the flag even for a non-zero SubType; only the getter applies the
            // gate.
            strValue = reader.GetAttribute("BrakeTestEnabled");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.BrakeTestEnabled = tempBool;
            }
            else
            {
                this.BrakeTestEnabled = true;
            }

            strValue = reader.GetAttribute("PowerBackDoorCalibrationEnabled");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.PowerBackDoorCalibrationEnabled = tempBool;
            }
            else
            {
                this.PowerBackDoorCalibrationEnabled = true;
            }

            // Back-door request names default to an empty string rather than null when absent.
            strValue = reader.GetAttribute("PowerBackDoorOpenClosedState");
            this._powerBackDoorOpenClosedCalibration = string.IsNullOrEmpty(strValue) ? string.Empty : strValue;

            strValue = reader.GetAttribute("PowerBackDoorMonitorCalibrationTest");
            this._powerBackDoorMonitorCalibration = string.IsNullOrEmpty(strValue) ? string.Empty : strValue;

            strValue = reader.GetAttribute("PowerBackDoorClearCalibrationTest");
            this._powerBackDoorClearCalibration = string.IsNullOrEmpty(strValue) ? string.Empty : strValue;

            strValue = reader.GetAttribute("PowerBackDoorVerifyClearCalibrationTest");
            this._powerBackDoorVerifyClearCalibration = string.IsNullOrEmpty(strValue) ? string.Empty : strValue;

            // The two drive flags fall back to false.
            strValue = reader.GetAttribute("IsRightHandDrive");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.IsRightHandDrive = tempBool;
            }
            else
            {
                this.IsRightHandDrive = false;
            }

            strValue = reader.GetAttribute("VehicleSupportsNonDefaultDrive");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.VehicleSupportsNonDefaultDrive = tempBool;
            }
            else
            {
                this.VehicleSupportsNonDefaultDrive = false;
            }

            // Speed defaults: upper 38, lower 32, required 40, brake upper 52, brake lower 44 and
            // brake required 50 km/h, each used when its attribute is missing or unparsable.
            strValue = reader.GetAttribute("UpperSpeedLimit");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.UpperSpeedLimit = tempValue;
            }
            else
            {
                // The km/h default is converted to user units because the setter expects user
                // units and converts back to km/h.
                this.UpperSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(38, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("LowerSpeedLimit");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.LowerSpeedLimit = tempValue;
            }
            else
            {
                this.LowerSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(32, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("RequiredSpeed");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.RequiredSpeed = tempValue;
            }
            else
            {
                this.RequiredSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(40, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("BrakeUpperSpeedLimit");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.BrakeUpperSpeedLimit = tempValue;
            }
            else
            {
                this.BrakeUpperSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(52, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("BrakeLowerSpeedLimit");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.BrakeLowerSpeedLimit = tempValue;
            }
            else
            {
                this.BrakeLowerSpeedLimit = GpsUnitsConverter.SpeedKmhToUserUnits(44, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("BrakeRequiredSpeed");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.BrakeRequiredSpeed = tempValue;
            }
            else
            {
                this.BrakeRequiredSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(50, this._units.SpeedUnits);
            }

            strValue = reader.GetAttribute("BrakeRequiredDistance");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.BrakeRequiredDistance = tempValue;
            }
            else
            {
                // Brake distance defaults to 19 m, converted to user distance units for the
                // setter.
                this.BrakeRequiredDistance = GpsUnitsConverter.DistanceMetresToUserUnits(19, this._units.DistanceUnits);
            }

            // Read before the VIN mask text below, because the mask parser picks its target array
            // from SelectedMaskType. Missing or unknown names fall back to Can.
            strValue = reader.GetAttribute("MaskType");
            VinMaskType tempMaskType;
            if (!string.IsNullOrEmpty(strValue) && Enum.TryParse<VinMaskType>(strValue, out tempMaskType))
            {
                this.SelectedMaskType = tempMaskType;
            }
            else
            {
                this.SelectedMaskType = VinMaskType.Can;
            }

            strValue = reader.GetAttribute("CalculateLocalHeading");
            if (!string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out tempBool))
            {
                this.CalculateLocalHeading = tempBool;
            }
            else
            {
                this.CalculateLocalHeading = false;
            }

            // A missing or unknown type falls back to DrifttestPass; either way
            // SetCentrelineTestType sets both drift flags and raises their notifications.
            strValue = reader.GetAttribute("CentrelineTestType");
            CentrelineTestType tempCentrelineTestType;
            if (!string.IsNullOrEmpty(strValue) && Enum.TryParse<CentrelineTestType>(strValue, out tempCentrelineTestType))
            {
                this.SetCentrelineTestType(tempCentrelineTestType);
            }
            else
            {
                this.SetCentrelineTestType(CentrelineTestType.DrifttestPass);
            }

            // The positive left-hand lateral speed is read first because the negative one falls
            // back to it.
            strValue = reader.GetAttribute("CentrelineLateralSpeed");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                // Lateral speeds are stored as absolute values. A missing or bad value falls back
                // to 38 km/h in user units, and a negative one to its positive value.
                this.CentrelineLateralSpeed = Math.Abs(tempValue);
            }
            else
            {
                this.CentrelineLateralSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(38, this._units.SpeedUnits);
            }

            // Preloaded with the positive value; the else branch below assigns the same fallback
            // again.
            this.CentrelineLateralSpeedNegative = this.CentrelineLateralSpeed;
            strValue = reader.GetAttribute("CentrelineLateralSpeedNegative");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.CentrelineLateralSpeedNegative = Math.Abs(tempValue);
            }
            else
            {
                this.CentrelineLateralSpeedNegative = this.CentrelineLateralSpeed;
            }

            // Right-hand lateral speed falls back on its own to 38 km/h, not to the left-hand
            // value.
            strValue = reader.GetAttribute("CentrelineRightHandLateralSpeed");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.CentrelineRightHandLateralSpeed = Math.Abs(tempValue);
            }
            else
            {
                this.CentrelineRightHandLateralSpeed = GpsUnitsConverter.SpeedKmhToUserUnits(38, this._units.SpeedUnits);
            }

            this.CentrelineRightHandLateralSpeedNegative = this.CentrelineRightHandLateralSpeed;
            strValue = reader.GetAttribute("CentrelineRightHandLateralSpeedNegative");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.CentrelineRightHandLateralSpeedNegative = Math.Abs(tempValue);
            }
            else
            {
                this.CentrelineRightHandLateralSpeedNegative = this.CentrelineRightHandLateralSpeed;
            }

            // Unlike most optional values above, missing clear-vision attributes leave the current
            // values untouched instead of resetting them.
            strValue = reader.GetAttribute("StandardDeviationTolerance");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                // The file holds this value in metres.
                this.ClearVisionStandardDeviationTolerance = GpsUnitsConverter.DistanceMetresToUserUnits(tempValue, this._units.DistanceUnits);
            }

            // The attribute names use SensorAngle where the properties say SteeringAngle; WriteXml
            // uses the same names.
            strValue = reader.GetAttribute("SensorAngleSensorRateOfChangeLimit");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionSteeringAngleSensorRateOfChangeLimit = tempValue;
            }

            strValue = reader.GetAttribute("SensorAngleSensorRateOfChangeDetectionTime");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionSteeringAngleSensorRateOfChangeDetectionTime = tempValue;
            }

            // Angles are taken as written, with no abs and no conversion.
            strValue = reader.GetAttribute("ClearVisionCvAngleLeftHandDriveNegative");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionCvAngleLeftHandDriveNegative = tempValue;
            }

            strValue = reader.GetAttribute("ClearVisionCvAngleLeftHandDrivePositive");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionCvAngleLeftHandDrivePositive = tempValue;
            }

            strValue = reader.GetAttribute("ClearVisionCvAngleRightHandDriveNegative");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionCvAngleRightHandDriveNegative = tempValue;
            }

            strValue = reader.GetAttribute("ClearVisionCvAngleRightHandDrivePositive");
            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out tempValue))
            {
                this.ClearVisionCvAngleRightHandDrivePositive = tempValue;
            }

            // Captured before ReadStartElement, which moves the reader past the start tag; after
            // that the empty-element state can no longer be checked.
            var isEmptyElement = reader.IsEmptyElement;
            // Throws XmlException if the reader is not on an element start tag.
            reader.ReadStartElement();

            // An empty vehicle element has no children and no end tag, so mask and tolerance
            // parsing and ReadEndElement are skipped.
            if (!isEmptyElement)
            {
                char[] delimeterChars = { ' ' };
                // The first child must be a text-only VIN mask element; ReadElementString returns
                // its text and moves past it. Example: "1  0 1" splits into three entries, since
                // RemoveEmptyEntries drops the gap left by repeated spaces.
                var vinMaskStringArray = reader.ReadElementString().Split(delimeterChars, StringSplitOptions.RemoveEmptyEntries);
                // Both masks are reset to zeroed arrays on each load, so the array that is not
                // selected ends up cleared.
                this.VehicleIdentificationNumberMask = new byte[17];
                this.VehicleIdentificationNumberBarCodeMask = new byte[23];
                switch (this.selectedMaskType)
                {
                    case VinMaskType.BarCode:
                        // At most 23 entries are parsed; extra entries are ignored and missing
                        // ones stay 0. byte.Parse throws for any entry that is not a number from 0
                        // to 255.
                        for (int i = 0; i < 23 && i < vinMaskStringArray.Length; i++)
                        {
                            this.VehicleIdentificationNumberBarCodeMask[i] = byte.Parse(vinMaskStringArray[i]);
                        }

                        break;
                    default:
                        // Any type other than BarCode fills the 17-byte mask. Example: "1 1 0"
                        // sets the first three bytes to 1, 1 and 0 and leaves the other fourteen
                        // at 0.
                        for (int i = 0; i < 17 && i < vinMaskStringArray.Length; i++)
                        {
                            this.VehicleIdentificationNumberMask[i] = byte.Parse(vinMaskStringArray[i]);
                        }

                        break;
                }

                // Walks the remaining nodes, dispatching known elements by local name until the
                // closing Vehicle tag; elements with other names are passed over.
                do
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "FrontTyrePressure":
                                // Pressure tolerances get the psi-to-user-units scale for the
                                // current pressure units before their values are read.
                                this.ReadToleranceValue(
                                    reader,
                                    this.FrontTyrePressure,
                                    GpsUnitsConverter.PressurePsiToUserUnitsScale(this._units.PressureUnits));
                                break;
                            case "RearTyrePressure":
                                this.ReadToleranceValue(
                                    reader,
                                    this.RearTyrePressure,
                                    GpsUnitsConverter.PressurePsiToUserUnitsScale(this._units.PressureUnits));
                                break;
                            case "CentrelineInitialSpeed":
                                this.ReadToleranceValue(
                                    reader,
                                    this.CentrelineInitialSpeed,
                                    GpsUnitsConverter.SpeedKmhToUserUnitsScale(this._units.SpeedUnits));
                                break;
                            case "CentrelineInitialHeading":
                                // Headings and steering angles are unit-free, so their scale is 1.
                                this.ReadToleranceValue(reader, this.CentrelineInitialHeading, 1);
                                break;
                            case "CentrelineRightHandInitialHeading":
                                this.ReadToleranceValue(reader, this.CentrelineRightHandInitialHeading, 1);
                                break;
                            case "SteeringAngle":
                                this.ReadToleranceValue(reader, this.SteeringAngleSensorLimit, 1);
                                break;
                            case "CentrelineSteeringAngle":
                                this.ReadToleranceValue(reader, this.CentrelineSteeringAngle, 1);
                                break;
                            // The gate is read only when its element is present, which WriteXml
                            // arranges only for JP.
                            case "CentrelineTestGate":
                                this.CentrelineTestSplit.ReadXml(reader);
                                // A gate read with type None is switched to Split.
                                if (this.CentrelineTestSplit.Type == Melmevo.DataSource.SplitType.None)
                                {
                                    this.CentrelineTestSplit.Type = Melmevo.DataSource.SplitType.Split;
                                }
                                break;
                        }
                    }

                    // Stops on the Vehicle end tag without reading past it, leaving it for
                    // ReadEndElement; the outer element must be named Vehicle for the loop to stop
                    // here.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Vehicle")
                    {
                        break;
                    }
                } while (reader.Read());

                // Consumes the closing Vehicle tag so the caller's reader is positioned after this
                // vehicle.
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes into an element the caller has already opened: all attributes first, since
        /// XmlWriter accepts attributes only before content, then the VinMask element and tolerance
        /// children. Values go through the user-unit getters, so the file holds the units active at
        /// save time, except StandardDeviationTolerance, which is written in metres. Numbers use
        /// double.ToString with the current culture, as double.Parse in ReadXml does.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            // Drift values are written as absolute values, the same form ReadXml stores.
            var centrelineDrift = Math.Abs(this.CentrelineDrift);
            writer.WriteAttributeString("CentrelineDrift", centrelineDrift.ToString());

            centrelineDrift = Math.Abs(this.CentrelineDriftNegative);
            writer.WriteAttributeString("CentrelineDriftNegative", centrelineDrift.ToString());

            centrelineDrift = Math.Abs(this.CentrelineRightHandDrift);
            writer.WriteAttributeString("CentrelineRightHandDrift", centrelineDrift.ToString());
           
            centrelineDrift = Math.Abs(this.CentrelineRightHandDriftNegative);
            writer.WriteAttributeString("CentrelineRightHandDriftNegative", centrelineDrift.ToString());

            // Written under CentrelineDeviationTolerance, the name ReadXml expects.
            writer.WriteAttributeString("CentrelineDeviationTolerance", this.CentrelineInitialDeviationTolerance.ToString());
            writer.WriteAttributeString("CentrelineHeadingRateOfChangeTolerance", this.CentrelineHeadingRateOfChangeTolerance.ToString());
            writer.WriteAttributeString("RequiredBatteryVoltage", this.RequiredBatteryVoltage.ToString());
            writer.WriteAttributeString("BatteryVoltageMinimum", this.BatteryVoltageMinimum.ToString());
            writer.WriteAttributeString("BatteryVoltageMaximum", this.BatteryVoltageMaximum.ToString());
            // Each request is written as a prefixed name so SetRequest can match it by type on
            // reload; an unset slot writes an empty attribute.
            this.WriteRequestTestName(writer, "FrontLeftTyrePressureTest", this.FrontLeftTyrePressureTest);
            this.WriteRequestTestName(writer, "FrontRightTyrePressureTest", this.FrontRightTyrePressureTest);
            this.WriteRequestTestName(writer, "RearLeftTyrePressureTest", this.RearLeftTyrePressureTest);
            this.WriteRequestTestName(writer, "RearRightTyrePressureTest", this.RearRightTyrePressureTest);
            this.WriteRequestTestName(writer, "VehicleSpeedTest", this.VehicleSpeedTest);
            this.WriteRequestTestName(writer, "IgnitionTest", this.IgnitionTest);
            this.WriteRequestTestName(writer, "HandbrakeTest", this.HandbrakeTest);
            this.WriteRequestTestName(writer, "BrakePedalTest", this.BrakePedalTest);
            this.WriteRequestTestName(writer, "RpmTest", this.RpmTest);
            this.WriteRequestTestName(writer, "SteeringAngleTest", this.SteeringAngleTest);
            this.WriteRequestTestName(writer, "BatteryVoltageTest", this.BatteryVoltageTest);
            this.WriteRequestTestName(writer, "HeadlightsOnTest", this.HeadlightsOnTest);
            this.WriteRequestTestName(writer, "HeadlightsOffTest", this.HeadlightsOffTest);
            this.WriteRequestTestName(writer, "TransitModeEnableTest", this.TransitModeEnableTest);
            this.WriteRequestTestName(writer, "TransitModeDisableTest", this.TransitModeDisableTest);
            // Back-door attribute names end in Test except the open/closed state, matching the
            // names ReadXml reads.
            this.WriteRequestTestName(writer, "PowerBackDoorOpenClosedState", this.PowerBackDoorOpenClosedState);
            this.WriteRequestTestName(writer, "PowerBackDoorMonitorCalibrationTest", this.PowerBackDoorMonitorCalibration);
            this.WriteRequestTestName(writer, "PowerBackDoorClearCalibrationTest", this.PowerBackDoorClearCalibration);
            this.WriteRequestTestName(writer, "PowerBackDoorVerifyClearCalibrationTest", this.PowerBackDoorVerifyClearCalibration);

            writer.WriteAttributeString("FrontDifferenceTolerance", this.FrontDifferenceTolerance.ToString());
            writer.WriteAttributeString("RearDifferenceTolerance", this.RearDifferenceTolerance.ToString());

            // Written from the capped getter, so a value above the cap is saved as the cap.
            writer.WriteAttributeString("CentreLineDriverInterferenceValue1", this.CentreLineDriverInterferenceValueKmh.ToString());
            writer.WriteAttributeString("CentreLineDriverInterferenceValue2", this.CentreLineDriverInterferenceValueSeconds.ToString());
            writer.WriteAttributeString("TyrePressureTestEnabled", this.TyrePressureTestEnabled.ToString());
            writer.WriteAttributeString("ClearVisionTestEnabled", this.ClearVisionTestEnabled.ToString());
            writer.WriteAttributeString("CentrelineTestEnabled", this.CentrelineTestEnabled.ToString());
            // The SubType-gated getters are written, so for a non-zero SubType these three flags
            // are saved as false.
            writer.WriteAttributeString("SpeedoTestEnabled", this.SpeedoTestEnabled.ToString());
            writer.WriteAttributeString("BrakeTestEnabled", this.BrakeTestEnabled.ToString());
            writer.WriteAttributeString("PowerBackDoorCalibrationEnabled", this.PowerBackDoorCalibrationEnabled.ToString());
            writer.WriteAttributeString("IsRightHandDrive", this.IsRightHandDrive.ToString());
            writer.WriteAttributeString("VehicleSupportsNonDefaultDrive", this.VehicleSupportsNonDefaultDrive.ToString());
            // Speed limits are written in the current user speed units.
            writer.WriteAttributeString("UpperSpeedLimit", this.UpperSpeedLimit.ToString());
            writer.WriteAttributeString("LowerSpeedLimit", this.LowerSpeedLimit.ToString());
            writer.WriteAttributeString("RequiredSpeed", this.RequiredSpeed.ToString());

            writer.WriteAttributeString("BrakeUpperSpeedLimit", this.BrakeUpperSpeedLimit.ToString());
            writer.WriteAttributeString("BrakeLowerSpeedLimit", this.BrakeLowerSpeedLimit.ToString());
            writer.WriteAttributeString("BrakeRequiredSpeed", this.BrakeRequiredSpeed.ToString());
            writer.WriteAttributeString("BrakeRequiredDistance", this.BrakeRequiredDistance.ToString());
            writer.WriteAttributeString("MaskType", this.SelectedMaskType.ToString());
            writer.WriteAttributeString("CalculateLocalHeading", this.CalculateLocalHeading.ToString());
            // Saved as the enum name; ReadXml parses it back with Enum.TryParse and reapplies it
            // to the drift flags.
            writer.WriteAttributeString("CentrelineTestType", this.CentrelineTestType.ToString());

            // The positive lateral speeds are written as held; only the negative ones go through
            // Math.Abs.
            writer.WriteAttributeString("CentrelineLateralSpeed", this.CentrelineLateralSpeed.ToString());
            centrelineDrift = Math.Abs(this.CentrelineLateralSpeedNegative);
            writer.WriteAttributeString("CentrelineLateralSpeedNegative", centrelineDrift.ToString());

            writer.WriteAttributeString("CentrelineRightHandLateralSpeed", this.CentrelineRightHandLateralSpeed.ToString());
            centrelineDrift = Math.Abs(this.CentrelineRightHandLateralSpeedNegative);
            writer.WriteAttributeString("CentrelineRightHandLateralSpeedNegative", centrelineDrift.ToString());

            // Written from the stored field, so ReadXml's conversion from metres restores it under
            // any distance unit setting.
            writer.WriteAttributeString("StandardDeviationTolerance", this.clearVisionStandardDeviationTolerance.ToString());
            writer.WriteAttributeString("SensorAngleSensorRateOfChangeLimit", this.clearVisionSteeringAngleSensorRateOfChangeLimit.ToString());
            writer.WriteAttributeString("SensorAngleSensorRateOfChangeDetectionTime", this.clearVisionSteeringAngleSensorRateOfChangeDetectionTime.ToString());

            writer.WriteAttributeString("ClearVisionCvAngleLeftHandDriveNegative", this.ClearVisionCvAngleLeftHandDriveNegative.ToString());
            writer.WriteAttributeString("ClearVisionCvAngleLeftHandDrivePositive", this.ClearVisionCvAngleLeftHandDrivePositive.ToString());
            writer.WriteAttributeString("ClearVisionCvAngleRightHandDriveNegative", this.ClearVisionCvAngleRightHandDriveNegative.ToString());
            writer.WriteAttributeString("ClearVisionCvAngleRightHandDrivePositive", this.ClearVisionCvAngleRightHandDrivePositive.ToString());

            // JP-only attributes, written before any child element.
            if (this.ConfigType == "JP")
            {
                writer.WriteAttributeString("CentrelineTestDistance", this.CentrelineTestDistance.ToString());
                writer.WriteAttributeString("CentrelineTestPreStartDistance", this.CentrelineTestPreStartDistance.ToString());
            }

            var vinMaskStringBuilder = new StringBuilder();
            // Saves the 17-byte mask for Can and the bar-code mask for any other type. Each byte
            // is followed by a space, so three bytes 1, 0, 1 become "1 0 1 " with a trailing space
            // that ReadXml's RemoveEmptyEntries ignores.
            var mask = (this.selectedMaskType == VinMaskType.Can) ? this.VehicleIdentificationNumberMask : this.VehicleIdentificationNumberBarCodeMask;
            foreach (var bit in mask)
            {
                vinMaskStringBuilder.Append(bit.ToString());
                vinMaskStringBuilder.Append(" ");
            }

            // Written as the first child element, the position ReadXml reads the mask text from.
            writer.WriteElementString("VinMask", vinMaskStringBuilder.ToString());
            // Element names here match the cases in ReadXml's node loop; SteeringAngleSensorLimit
            // is saved as SteeringAngle.
            this.WriteToleranceValue(writer, this.FrontTyrePressure, "FrontTyrePressure");
            this.WriteToleranceValue(writer, this.RearTyrePressure, "RearTyrePressure");
            this.WriteToleranceValue(writer, this.CentrelineInitialSpeed, "CentrelineInitialSpeed");
            this.WriteToleranceValue(writer, this.CentrelineInitialHeading, "CentrelineInitialHeading");
            this.WriteToleranceValue(writer, this.CentrelineRightHandInitialHeading, "CentrelineRightHandInitialHeading");
            this.WriteToleranceValue(writer, this.SteeringAngleSensorLimit, "SteeringAngle");
            this.WriteToleranceValue(writer, this.CentrelineSteeringAngle, "CentrelineSteeringAngle");

            if (this.ConfigType == "JP")
            {
                // Written last and only for JP.
                writer.WriteStartElement("CentrelineTestGate");
                this.CentrelineTestSplit.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sets both drift flags directly from a test type, bypassing their setters, then raises
        /// both notifications and recomputes CentrelineTestType. With the pair as
        /// (DriftPassLateralSpeedFail, DriftFailLateralSpeedPass): DrifttestFail gives (false,
        /// false), DrifttestFailLateralSpeedPass (true, true), DrifttestPass (true, false) and
        /// DrifttestPassLateralSpeedFail (false, true). A value outside these cases leaves the
        /// flags as they were.
        /// </summary>
        internal void SetCentrelineTestType(CentrelineTestType testType)
        {
            switch (testType)
            {
                case CentrelineTestType.DrifttestFail:
                    {
                        this.driftPassLateralSpeedFail = false;
                        this.driftFailLateralSpeedPass = false;
                    }
                    break;
                case CentrelineTestType.DrifttestFailLateralSpeedPass:
                    {
                        this.driftPassLateralSpeedFail = true;
                        this.driftFailLateralSpeedPass = true;
                    }
                    break;
                case CentrelineTestType.DrifttestPass:
                    {
                        this.driftPassLateralSpeedFail = true;
                        this.driftFailLateralSpeedPass = false;
                    }
                    break;
                case CentrelineTestType.DrifttestPassLateralSpeedFail:
                    {
                        this.driftPassLateralSpeedFail = false;
                        this.driftFailLateralSpeedPass = true;
                    }
                    break;

            }
            this.RaisePropertyChanged("DriftPassLateralSpeedFail");
            this.RaisePropertyChanged("DriftFailLateralSpeedPass");
            // The private overload maps the pair back, so each listed type comes back unchanged;
            // an unlisted value yields the type of the unchanged flags.
            this.CentrelineTestType = this.SetCentrelineTestType(this.DriftPassLateralSpeedFail, this.DriftFailLateralSpeedPass);
        }

        /// <summary>
        ///     Sets the request definitions.
        /// </summary>
        /// <param name="requests">
        /// The requests.
        /// </param>
        internal void SetRequest(ObservableCollection<RequestDefinition> requests)
        {
            // Resolves the request names captured by ReadXml into objects from the given
            // collection. Requests are visited in order and every slot still null is tested
            // against each one, so the first matching request wins and later matches are ignored;
            // a slot whose name matches nothing stays null. Must run after ReadXml; slots already
            // filled, for example by Clone, are left alone.
            foreach (var request in requests)
            {
                // A non-matching test assigns null back through the setter, which raises
                // PropertyChanged for the slot.
                if (this.FrontLeftTyrePressureTest == null)
                {
                    this.FrontLeftTyrePressureTest = this.SetRequest(requests, request, this._fl);
                }

                if (this.FrontRightTyrePressureTest == null)
                {
                    this.FrontRightTyrePressureTest = this.SetRequest(requests, request, this._fr);
                }

                if (this.RearLeftTyrePressureTest == null)
                {
                    this.RearLeftTyrePressureTest = this.SetRequest(requests, request, this._rl);
                }

                if (this.RearRightTyrePressureTest == null)
                {
                    this.RearRightTyrePressureTest = this.SetRequest(requests, request, this._rr);
                }

                if (this.VehicleSpeedTest == null)
                {
                    this.VehicleSpeedTest = this.SetRequest(requests, request, this._vSpd);
                }

                if (this.IgnitionTest == null)
                {
                    this.IgnitionTest = this.SetRequest(requests, request, this._ign);
                }

                if (this.HandbrakeTest == null)
                {
                    this.HandbrakeTest = this.SetRequest(requests, request, this._hndBrk);
                }

                if (this.BrakePedalTest == null)
                {
                    this.BrakePedalTest = this.SetRequest(requests, request, this._brkPdl);
                }

                if (this.RpmTest == null)
                {
                    this.RpmTest = this.SetRequest(requests, request, this._rpm);
                }

                if (this.SteeringAngleTest == null)
                {
                    this.SteeringAngleTest = this.SetRequest(requests, request, this._strAng);
                }

                if (this.BatteryVoltageTest == null)
                {
                    this.BatteryVoltageTest = this.SetRequest(requests, request, this._volt);
                }

                if (this.HeadlightsOnTest == null)
                {
                    this.HeadlightsOnTest = this.SetRequest(requests, request, this._lightOn);
                }

                if (this.HeadlightsOffTest == null)
                {
                    this.HeadlightsOffTest = this.SetRequest(requests, request, this._lightOff);
                }

                if (this.TransitModeEnableTest == null)
                {
                    this.TransitModeEnableTest = this.SetRequest(requests, request, this._tranOn);
                }

                if (this.TransitModeDisableTest == null)
                {
                    this.TransitModeDisableTest = this.SetRequest(requests, request, this._tranOff);
                }

                // The back-door names come from ReadXml as empty strings, not null, when their
                // attributes were absent.
                if (this.PowerBackDoorOpenClosedState == null)
                {
                    this.PowerBackDoorOpenClosedState = this.SetRequest(requests, request, this._powerBackDoorOpenClosedCalibration);
                }

                if (this.PowerBackDoorMonitorCalibration == null)
                {
                    this.PowerBackDoorMonitorCalibration = this.SetRequest(
                        requests,
                        request,
                        this._powerBackDoorMonitorCalibration);
                }

                if (this.PowerBackDoorClearCalibration == null)
                {
                    this.PowerBackDoorClearCalibration = this.SetRequest(
                        requests,
                        request,
                        this._powerBackDoorClearCalibration);
                }

                if (this.PowerBackDoorVerifyClearCalibration == null)
                {
                    this.PowerBackDoorVerifyClearCalibration = this.SetRequest(
                        requests,
                        request,
                        this._powerBackDoorVerifyClearCalibration);
                }
            }
        }

        /// <summary>
        /// Sets the scale first, then reads the Value and Tolerance attributes of the current
        /// element without moving the reader. Both are required: double.Parse throws if either is
        /// missing.
        /// </summary>
        private void ReadToleranceValue(XmlReader reader, ToleranceValue toleranceValue, double scale)
        {
            toleranceValue.Scale = scale;
            toleranceValue.Value = double.Parse(reader.GetAttribute("Value"));
            toleranceValue.Tolerance = double.Parse(reader.GetAttribute("Tolerance"));
        }

        /// <summary>
        /// Maps the flag pair to a test type, the inverse of the public SetCentrelineTestType.
        /// Example: (true, false) gives DrifttestPass and (false, true) gives
        /// DrifttestPassLateralSpeedFail.
        /// </summary>
        private CentrelineTestType SetCentrelineTestType(bool driftPassLateralSpeedFail, bool driftFailLateralSpeedPass)
        {
            // This starting value is overwritten by one of the four branches for every flag pair.
            var testType = CentrelineTestType.DrifttestFail;
            if (driftPassLateralSpeedFail == false)
            {
                if (driftFailLateralSpeedPass)
                {
                    testType = CentrelineTestType.DrifttestPassLateralSpeedFail;
                }
                else
                {
                    testType = CentrelineTestType.DrifttestFail;
                }
            }
            else
            {
                if (driftFailLateralSpeedPass == false)
                {
                    testType = CentrelineTestType.DrifttestPass;
                }
                else
                {
                    testType = CentrelineTestType.DrifttestFailLateralSpeedPass;
                }
            }

            return testType;
        }

        /// <summary>
        /// Tests one request against a saved name. "obd_" plus the request name matches only an
        /// ObdRequestDefinition, "broadcast_" plus the name only a BroadcastRequestDefinition, and
        /// an unprefixed saved name a request of any type with exactly that name. Example: a saved
        /// "obd_Rpm" matches an OBD request named Rpm but not a broadcast one. Returns null when
        /// nothing matches.
        /// </summary>
        private RequestDefinition SetRequest(ObservableCollection<RequestDefinition> requests, RequestDefinition request, string requiredName)
        {
            RequestDefinition foundRequest = null;
            // A prefixed match of the wrong type returns null without going on to the plain-name
            // test.
            if (string.Equals("obd_" + request.Name, requiredName))
            {
                if (request as ObdRequestDefinition != null)
                {
                    foundRequest = request;
                }
            }
            else if (string.Equals("broadcast_" + request.Name, requiredName))
            {
                if (request as BroadcastRequestDefinition != null)
                {
                    foundRequest = request;
                }
            }
            else if (string.Equals(request.Name, requiredName))
            {
                // Unprefixed name; the request type is not checked.
                foundRequest = request;
            }

            return foundRequest;
        }

        /// <summary>
        /// Inverse of the matching in the private SetRequest: OBD and broadcast requests get their
        /// prefix, other subtypes the bare name, and a null request or name an empty attribute.
        /// </summary>
        private void WriteRequestTestName(XmlWriter writer, string attributeString, RequestDefinition request)
        {
            if (request == null || request.Name == null)
            {
                writer.WriteAttributeString(attributeString, string.Empty);
            }
            else if (request as ObdRequestDefinition != null)
            {
                // ObdRequestDefinition is tested first, so a request of that type always gets the
                // obd_ prefix.
                writer.WriteAttributeString(attributeString, "obd_" + request.Name);
            }
            else if (request as BroadcastRequestDefinition != null)
            {
                writer.WriteAttributeString(attributeString, "broadcast_" + request.Name);
            }
            else
            {
                writer.WriteAttributeString(attributeString, request.Name);
            }
        }

        /// <summary>
        /// Wraps the tolerance value in an element of the given name; ReadXml finds it by that name
        /// and reads Value and Tolerance from its attributes.
        /// </summary>
        private void WriteToleranceValue(XmlWriter writer, ToleranceValue toleranceValue, string name)
        {
            writer.WriteStartElement(name);
            toleranceValue.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
