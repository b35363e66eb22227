/*
 * Holds one session's inputs for the test: site and weather details, driver, vehicle, engine, tyre
 * and wheel descriptions, plus power, kerb mass, idle and rated RPM and front and rear offsets.
 * Each setter stores a value and raises a change notification only when the value differs. The
 * power, kerb mass and RPM setters also announce the read-only derived values, which are
 * recomputed on every read rather than stored. These are PMR, the reference accelerations and
 * their limits, and the start and end RPM limits. Left and right navigation steps TabIndex through
 * positions 0 to 4. Validate checks PMR and the offsets, sets three permission flags and returns
 * either null or the joined messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.R41Test.Properties;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41SessionData : SessionDataBase
    {
        #region fields

        /// <summary>
        /// Site and weather details entered by the user; none of the derived properties in this
        /// class read them.
        /// </summary>
        private string testTrack;
        private string testFacility;
        
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        private double windSpeed;

        private string vehicleModel;
        /// <summary>
        /// Power and kerbMass are the inputs of PMR, and through it of the reference accelerations
        /// and MaxRPMAtEnd; a zero in either makes PMR null.
        /// </summary>
        private double power;
        /// <summary>
        /// Idle and rated RPM feed MinRPMAtStart and MaxRPMAtEnd; a zero in either makes both of
        /// those null.
        /// </summary>
        private int idleRPM;
        private int ratedEngineRPM;
        /// <summary>
        /// Validate requires each offset to be at least 0.001 and their sum to be at least 1.0.
        /// </summary>
        private double frontOffset;
        private double rearOffset;
        private double kerbMass;
        private double backgroundNoise;

        private string vehicleNumber;
        private string engineModel;
        private string engineNumber;
        private string engineCapacity;
        private string exhaustModel;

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

        /// <summary>
        /// Selected tab position; the navigation overrides keep it between 0 and 4.
        /// </summary>
        private int tabIndex;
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
                // Assigning the current value does nothing, so listeners hear only of real
                // changes. String comparison is by value, so null and an empty string count as
                // different.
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
                // Doubles compare exactly, so any difference raises a notification; NaN never
                // equals itself, so assigning NaN over NaN notifies again each time.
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
        /// Wind Speed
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
        /// Get or set the test vehicle model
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
        /// Get or set the test vehicle power
        /// </summary>
        [SessionData(false)]
        public double Power
        {
            get { return power; }
            set
            {
                if (power != value)
                {
                    power = value;
                    // The derived properties have no setters and are recomputed on read, so these
                    // extra notifications are what tell bound views to refresh PMR, the reference
                    // accelerations and MaxRPMAtEnd. MinRPMAtStart is not announced because it
                    // does not use power. A new PMR-based property needs its name added here and
                    // in the KerbMass setter.
                    OnPropertyChanged("Power");
                    OnPropertyChanged("PMR");
                    OnPropertyChanged("ReferenceAccelerationUrban");
                    OnPropertyChanged("ReferenceAcceleration");
                    OnPropertyChanged("ReferenceAccelerationMin");
                    OnPropertyChanged("ReferenceAccelerationMax");
                    OnPropertyChanged("MaxRPMAtEnd");
                }
            }
        }

        /// <summary>
        /// Get or set the test vehicle idle RPM
        /// </summary>
        [SessionData(true)]
        public int IdleRPM
        {
            get { return idleRPM; }
            set
            {
                if (idleRPM != value)
                {
                    idleRPM = value;
                    // Idle RPM enters both RPM limits but not PMR, so only those two are announced
                    // along with it.
                    OnPropertyChanged("IdleRPM");
                    OnPropertyChanged("MinRPMAtStart");
                    OnPropertyChanged("MaxRPMAtEnd");
                }
            }
        }

        /// <summary>
        /// Get or set the test vehicle rated engine RPM
        /// </summary>
        [SessionData(true)]
        public int RatedEngineRPM
        {
            get { return ratedEngineRPM; }
            set
            {
                if (ratedEngineRPM != value)
                {
                    ratedEngineRPM = value;
                    // Rated RPM enters the same two RPM formulas as idle RPM, hence the same pair
                    // of notifications.
                    OnPropertyChanged("RatedEngineRPM");
                    OnPropertyChanged("MinRPMAtStart");
                    OnPropertyChanged("MaxRPMAtEnd");
                }
            }
        }

        /// <summary>
        /// Get or set the test vehicle front offset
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
        /// Get or set the test vehicle rear offset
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
        /// Get or set the test vehicle kerb mass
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
                    // Kerb mass is part of the PMR denominator, so it announces the same derived
                    // set as Power.
                    OnPropertyChanged("KerbMass");
                    OnPropertyChanged("PMR");
                    OnPropertyChanged("ReferenceAccelerationUrban");
                    OnPropertyChanged("ReferenceAcceleration");
                    OnPropertyChanged("ReferenceAccelerationMin");
                    OnPropertyChanged("ReferenceAccelerationMax");
                    OnPropertyChanged("MaxRPMAtEnd");
                }
            }
        }

        /// <summary>
        /// Get or set the background noise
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
        /// Get or set the vehicle number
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
        /// Get or set the vehicle engine model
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
        /// Get or set the vehicle engine number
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
        /// Get or set the vehicle engine capacity
        /// </summary>
        [SessionData(false)]
        public string EngineCapacity
        {
            get { return engineCapacity; }
            set
            {
                if (engineCapacity != value)
                {
                    engineCapacity = value;
                    OnPropertyChanged("EngineCapacity");
                }
            }
        }

        /// <summary>
        /// Get or set the vehicle exhaust model
        /// </summary>
        [SessionData(false)]
        public string ExhaustModel
        {
            get { return exhaustModel; }
            set
            {
                if (exhaustModel != value)
                {
                    exhaustModel = value;
                    OnPropertyChanged("ExhaustModel");
                }
            }
        }

        /// <summary>
        /// Get or set the driver's name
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
        /// Get or set the test vehicle front tyre make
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
        /// Get or set the test vehicle rear tyre make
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
        /// Get or set the test vehicle front tyre dimensions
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
        /// Get or set the test vehicle rear tyre dimensions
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
                    OnPropertyChanged("RearTyreDimensions");
                }
            }
        }

        /// <summary>
        /// Get or set the test vehicle front tyre model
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
        /// Get or set the test vehicle rear tyre model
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
        /// Get or set the test vehicle front tyre pressure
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
        /// Get or set the test vehicle rear tyre pressure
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
        /// Get or set the test vehicle front wheel dimensions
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
        /// Get or set the test vehicle rear wheel dimensions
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

        /// <summary>
        /// Computed from PMR on each read and null whenever PMR is null. Example: PMR 66.67 gives
        /// 3.33 × log10(66.67) − 4.16 = 3.33 × 1.824 − 4.16 ≈ 1.91 before unit conversion.
        /// </summary>
        public AccelerationG? ReferenceAcceleration
        {
            get
            {
                double? pmr = PMR;
                if (pmr.HasValue)
                {
                    double acceleration = (3.33 * Math.Log10(pmr.Value)) - 4.16; //From ECE R41 conversion
                    // The raw number is passed as AccelerationUnit.G, converted to the default
                    // unit and cast to AccelerationG. ReferenceAccelerationMin and
                    // ReferenceAccelerationMax scale this converted result.
                    return (AccelerationG)(AccelerationConstants.ConvertToDefaultAccelerationUnit(
                        acceleration, AccelerationUnit.G));
                }
                return null;
            }
        }

        /// <summary>
        /// Same scheme as ReferenceAcceleration with other coefficients; for PMR 66.67 it gives
        /// 1.28 × 1.824 − 1.19 ≈ 1.15 before conversion. The Min and Max limits and Validate do not
        /// use it.
        /// </summary>
        public AccelerationG? ReferenceAccelerationUrban
        {
            get
            {
                double? pmr = PMR;
                if (pmr.HasValue)
                {
                    double acceleration = (1.28 * Math.Log10(pmr.Value)) - 1.19; //From ECE R51 conversion
                    return (AccelerationG)(AccelerationConstants.ConvertToDefaultAccelerationUnit(
                        acceleration, AccelerationUnit.G));
                }
                return null;
            }
        }

        /// <summary>
        /// Lower acceptance limit, taken from the converted ReferenceAcceleration, so it is null
        /// exactly when PMR is null; a reference of 1.91 gives about 1.72.
        /// </summary>
        public AccelerationG? ReferenceAccelerationMin
        {
            get
            {
                AccelerationG? referenceAccelerationValueSelected =
                    ReferenceAcceleration; 
                if (referenceAccelerationValueSelected.HasValue)
                {
                    return (AccelerationG)((double)referenceAccelerationValueSelected.Value * 0.9);  //Minimum acceleration acceptance is violated if the measurement is lower than 90 % of the requested reference accelaration
                }
                return null;
            }
        }

        /// <summary>
        /// Start RPM is the idle speed plus a tenth of the span from idle to rated speed. Example:
        /// rated 6000 and idle 800 give 0.1 × 5200 + 800 = 1320. It does not depend on PMR.
        /// </summary>
        public double? MinRPMAtStart
        {
            get
            {
                // A zero in either RPM is treated as not entered, which gives null instead of a
                // limit built from a missing input.
                if (RatedEngineRPM != 0 && IdleRPM != 0)
                {
                    return ((0.1 * (RatedEngineRPM - IdleRPM)) + IdleRPM); //From ECE R51 conversion
                }
                return null;
            }
        }

        /// <summary>
        /// End RPM limit, with the formula chosen by PMR band; it is null if PMR is null or either
        /// RPM is zero. PMR is read several times, and each read recomputes it from Power and
        /// KerbMass.
        /// </summary>
        public double? MaxRPMAtEnd
        {
            get
            {
                if ((PMR != null )&& (RatedEngineRPM != 0) && (IdleRPM != 0))
                {
                    double nc;
                    // PMR was already checked to be non-null above, so this lifted nullable
                    // comparison acts as a plain one.
                    if (PMR <= 66)
                    {
                        // Fixed share of the idle-to-rated span: rated 6000 and idle 800 give 0.85
                        // × 5200 + 800 = 5220.
                        nc = (0.85 * (RatedEngineRPM - IdleRPM)) + IdleRPM; //Engine laden speed (when vehicle speed is increasing) ECE R51 conversion
                    }
                    else
                    {
                        // Above 66 the share shrinks as PMR grows. At PMR 100, 3.4 × 100^-0.33 ≈
                        // 0.744, so 0.744 × 5200 + 800 ≈ 4669. At PMR 66 the factor is about
                        // 0.853, so the two branches nearly meet at the boundary.
                        nc = 3.4 * Math.Pow(PMR.Value,-0.33) * (RatedEngineRPM - IdleRPM) + IdleRPM;                       
                    }

                    return nc;
                }
                return null;
            }
        }

        /// <summary>
        /// Upper acceptance limit, taken from the converted ReferenceAcceleration; a reference of
        /// 1.91 gives about 2.10, and a null PMR gives null here too.
        /// </summary>
        public AccelerationG? ReferenceAccelerationMax
        {
            get
            {

                AccelerationG? referenceAccelerationValueSelected =
                    ReferenceAcceleration; 
                if (referenceAccelerationValueSelected.HasValue)
                {
                    return (AccelerationG)((double)referenceAccelerationValueSelected.Value * 1.1); //Maximum acceleration acceptance is violated if the measurement is greater than 110 % of the requested reference accelaration
                }
                return null;
            }
        }

        /// <summary>
        /// Ratio of power to kerb mass plus 75, recomputed on each read and used by most derived
        /// values. Example: power 100 and kerb mass 1425 give 1000 × 100 / 1500 ≈ 66.67.
        /// </summary>
        public double? PMR
        {
            get
            {
                // Zero power or zero kerb mass counts as not entered and yields null. That null
                // carries into every PMR-based property and makes Validate skip its PMR check.
                if (Power != 0 && KerbMass != 0) 
                {
                    return (1000 * Power) / (KerbMass + 75);//75 kg per seat for a driver and 0 kg for other seats
                }
                return null;
            }
        }
        /// <summary>
        /// Get or set the index of the selected tab (displayed in the test screen)
        /// </summary>
        public int TabIndex
        {
            get { return this.tabIndex; }
            set
            {
                // TabIndex is changed through this property by the navigation overrides, so each
                // step raises a notification.
                if (tabIndex != value)
                {
                    tabIndex = value;
                    OnPropertyChanged("TabIndex");
                }
            }
        }
        #endregion

        #region override

        ///<inheritdoc/>
        protected override bool HasLeftRightNavigation
        {
            // Reports that this session supports left and right navigation, which the CanMove and
            // OnMove overrides below define.
            get { return true; }
        }

        ///<inheritdoc/>
        protected override bool CanMoveLeft(object parameter)
        {
            // Tab 0 is the first position, so moving left is refused there.
            return tabIndex > 0;
        }

        ///<inheritdoc/>
        protected override bool CanMoveRight(object parameter)
        {
            // There are five positions, 0 to 4, and moving right is refused on the last one;
            // adding a tab means raising this bound.
            return tabIndex < 4;
        }

        ///<inheritdoc/>
        protected override void OnMoveRight(object parameter)
        {
            // The base handling runs first, then the index moves by one. Going through TabIndex
            // rather than the field raises the change notification.
            base.OnMoveRight(parameter);
            TabIndex++;
        }

        ///<inheritdoc/>
        protected override void OnMoveLeft(object parameter)
        {
            base.OnMoveLeft(parameter);
            // Mirrors OnMoveRight: the base runs first, then the property is decremented so
            // listeners are notified.
            TabIndex--;
        }

        ///<inheritdoc/>
        protected override string Validate(PluginBase.Settings.SettingsBase settings, out bool allowToSave,
            out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            // All three flags start permissive, and each failing check clears only the flags it
            // affects.
            allowToSave = true;
            isValidForReportToRun = true;
            isValidForTestToRun = true;
            // PMR is computed once here and reused for both the comparison and the message.
            double? pmr = PMR; //ratio between cut-off power and test mass
            List<string> validationResult = new List<string>();
            // A null PMR, meaning power or mass is missing, skips this check. A PMR at or below 50
            // blocks saving and reporting but still lets the test run; for example, 48.3 adds the
            // warning formatted as 48.30.
            if ((pmr.HasValue) && (pmr.Value <= 50))
            {
                allowToSave = false;
                isValidForReportToRun = false;
                validationResult.Add(String.Format(Properties.Resources.PMRWarning, pmr.Value.ToString("0.00")));
            }
            // The fields are read directly and hold the same values as the properties. 0.4 and 0.5
            // each pass the 0.001 minimum but sum to 0.9 and fail; this failure clears all three
            // flags, including the test flag.
            if (frontOffset < 0.001 || rearOffset < 0.001 || (frontOffset + rearOffset) < 1.0)
            {
                allowToSave = false;
                isValidForReportToRun = false;
                isValidForTestToRun = false;
                validationResult.Add(Properties.Resources.FrontAndRearOffsetsMustBeDefined);
            }

            // Null means no problems. Otherwise the messages are joined one per line, with the PMR
            // warning first when both checks fail.
            return validationResult.Count == 0 ? null : string.Join(Environment.NewLine, validationResult);
        }

        #endregion
    }
}
