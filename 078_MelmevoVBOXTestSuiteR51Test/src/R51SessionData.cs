using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// Session data for one test run; the calculated values below depend only on power, kerb mass
    /// and the two engine speeds, and are null until those inputs are usable.
    /// </summary>
    public class R51SessionData : SessionDataBase
    {
        #region Fields

        private string testTrack;
        private string testFacility;
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        private double windSpeed;
        private double backgroundNoise;

        private string vehicleModel;
        private double power;
        private int idleRPM;
        private int ratedEngineRPM;
        private bool engineLocationDefined;
        private EngineLocation engineLocation;
        /// <summary>
        /// Guards the engine location setter against re-entry while the reference point text is
        /// being refreshed.
        /// </summary>
        private bool updating;
        private double frontOffset;
        private double rearOffset;
        private double kerbMass;
        private string vehicleNumber;
        private string engineModel;
        private string engineNumber;
        private string engineCapacity;
        private string exhaustModel;
        private bool isElectricVehicle;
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

        #region Constructor
        #endregion

        #region Properties

        #region Session info
        /// <summary>
        /// Gets or sets the Test Track used.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get { return testTrack; }
            set
            {
                if (Equals(testTrack, value)) { return; }
                testTrack = value;
                OnPropertyChanged(nameof(TestTrack));
            }
        }

        /// <summary>
        /// Gets or sets the Test Facility used.
        /// </summary>
        [SessionData(false)]
        public string TestFacility
        {
            get { return testFacility; }
            set
            {
                if (Equals(testFacility, value)) { return; }
                testFacility = value;
                OnPropertyChanged(nameof(TestFacility));
            }
        }

        /// <summary>
        /// Gets or sets the comments (at the time of the test - there is a separate one in this 'Session Data' that the operator can edit later, after the data has been collected).
        /// </summary>
        /// <value>The comments.</value>
        [SessionData(false)]
        public string Comments
        {
            get { return comments; }
            set
            {
                if (Equals(comments, value)) { return; }
                comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// Gets or sets the prevailing weather conditions.
        /// </summary>
        [SessionData(false)]
        public string Weather
        {
            get { return weather; }
            set
            {
                if (Equals(weather, value)) { return; }
                weather = value;
                OnPropertyChanged(nameof(Weather));
            }
        }

        /// <summary>
        /// Gets or sets the ambient temperature in degrees celsius.
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get { return temperature; }
            set
            {
                // Exact floating point comparison is intended here; any change in the stored
                // value, however small, raises a notification.
                if (temperature == value) { return; }
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }

        /// <summary>
        /// Gets or sets the track surface temperature.
        /// </summary>
        [SessionData(false)]
        public double TrackTemperature
        {
            get { return trackTemperature; }
            set
            {
                if (trackTemperature == value) { return; }
                trackTemperature = value;
                OnPropertyChanged(nameof(TrackTemperature));
            }
        }

        /// <summary>
        /// Gets or sets the ambient humidity percentage.
        /// </summary>
        [SessionData(false)]
        public double Humidity
        {
            get { return humidity; }
            set
            {
                if (humidity == value) { return; }
                humidity = value;
                OnPropertyChanged(nameof(Humidity));
            }
        }

        /// <summary>
        /// Gets or sets the wind speed.
        /// </summary>
        [SessionData(false)]
        public double WindSpeed
        {
            get { return windSpeed; }
            set
            {
                if (windSpeed == value) { return; }
                windSpeed = value;
                OnPropertyChanged(nameof(WindSpeed));
            }
        }

        /// <summary>
        /// Gets or sets the background noise level.
        /// </summary>
        [SessionData(false)]
        public double BackgroundNoise
        {
            get { return backgroundNoise; }
            set
            {
                if (backgroundNoise == value) { return; }
                backgroundNoise = value;
                OnPropertyChanged(nameof(BackgroundNoise));
            }
        }
        #endregion

        #region Vehicle
        /// <summary>
        /// Gets or sets the vehicle model.
        /// </summary>
        [SessionData(false)]
        public string VehicleModel
        {
            get { return vehicleModel; }
            set
            {
                if (Equals(vehicleModel, value)) { return; }
                vehicleModel = value;
                OnPropertyChanged(nameof(VehicleModel));
            }
        }

        /// <summary>
        /// Gets or sets the vehicle power.
        /// </summary>
        [SessionData(false)]
        public double Power
        {
            get { return power; }
            set
            {
                if (power == value) { return; }
                power = value;
                OnPropertyChanged(nameof(Power));
                // Every value derived from power is re-notified here, because bindings to
                // calculated properties would otherwise keep showing stale numbers.
                OnPropertyChanged(nameof(PMR));
                OnPropertyChanged(nameof(TargetAcceleration));
                OnPropertyChanged(nameof(ReferenceAcceleration));
                OnPropertyChanged(nameof(ReferenceAccelerationMin));
                OnPropertyChanged(nameof(ReferenceAccelerationMax));
                OnPropertyChanged(nameof(MaxRPMAtEnd));
            }
        }
        #endregion

        #region Offsets & Engine RPM limits

        /// <summary>
        /// Gets or sets the idle RPM of the vehicle.
        /// </summary>
        [SessionData(true)]
        public int IdleRPM
        {
            get { return idleRPM; }
            set
            {
                // A change to either engine speed shifts both RPM limits, so both are notified
                // alongside the raw value.
                if (Equals(idleRPM, value)) { return; }
                idleRPM = value;
                OnPropertyChanged(nameof(IdleRPM));
                OnPropertyChanged(nameof(MinRPMAtStart));
                OnPropertyChanged(nameof(MaxRPMAtEnd));
            }
        }

        /// <summary>
        /// Gets or sets the rated engine RPM of the vehicle.
        /// </summary>
        [SessionData(true)]
        public int RatedEngineRPM
        {
            get { return ratedEngineRPM; }
            set
            {
                if (Equals(ratedEngineRPM, value)) { return; }
                ratedEngineRPM = value;
                OnPropertyChanged(nameof(RatedEngineRPM));
                OnPropertyChanged(nameof(MinRPMAtStart));
                OnPropertyChanged(nameof(MaxRPMAtEnd));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the engine location is known for this vehicle.
        /// </summary>
        [SessionData(true)]
        public bool EngineLocationDefined
        {
            get { return engineLocationDefined; }
            set
            {
                if (value == engineLocationDefined) { return; }
                engineLocationDefined = value;
                // The reference point names are refreshed before the change notification, so
                // listeners see the updated settings text when they react.
                UpdateReferencePointText();
                // This raises the notification through a string name rather than nameof, so
                // renaming the property means updating this literal too.
                RaisePropertyChanged("EngineLocationDefined");
            }
        }

        /// <summary>
        /// Gets or sets the location of the engine from the vehicle.
        /// </summary>
        [SessionData(true)]
        public EngineLocation EngineLocation
        {
            get { return engineLocation; }
            set
            {
                // A value set while an update is already running is dropped rather than queued,
                // which stops a loop between this setter and whatever reacts to the notification.
                if (value == engineLocation || updating) { return; }
                updating = true;
                engineLocation = value;
                // The reference point names depend on the new location, so the field is assigned
                // first.
                UpdateReferencePointText();
                RaisePropertyChanged("EngineLocation");
                // The flag is cleared only after the notification has been raised; an exception
                // thrown by a listener would leave it set and block later changes.
                updating = false;
            }
        }

        /// <summary>
        /// Updates the text displayed in the heading above the test results, based upon the value of the <see cref="engineLocationDefined"/>.
        /// </summary>
        private void UpdateReferencePointText()
        {
            // The view model and settings are absent when the offset is computed for a report, so
            // the cast may legitimately give null.
            R51TestViewModel R51TestViewModel = PluginVM as R51TestViewModel;
            R51Settings r51Settings;
            
            // This is required as this code may be executed when we are computing the reference point offset for the report (which does not have a ViewModel or in a situation when we are switching engine location back and forth and the settings aren't defined)
            if (R51TestViewModel == null || (r51Settings = PluginVM.MySetting as R51Settings) == null) { return; }

            // We need to update the names of the reference points to reflect whether an engine location has been defined or not
            if (!engineLocationDefined)
            {
                // With no engine location there is no named reference point, so both names are
                // blanked and the heading shows none.
                r51Settings.StartReferencePoint = string.Empty;
                r51Settings.EndReferencePoint = string.Empty;
            }
            else
            {
                // The start point follows the engine position, while the end point is always the
                // rear of the vehicle.
                r51Settings.StartReferencePoint = this.EngineLocation == EngineLocation.Front ? PluginBase.Properties.Resources.Front : EngineLocation == EngineLocation.Middle ? Properties.Resources.Middle : PluginBase.Properties.Resources.Rear;
                r51Settings.EndReferencePoint = PluginBase.Properties.Resources.Rear;
            }
            // The heading is refreshed explicitly because changing the settings strings alone does
            // not redraw it.
            R51TestViewModel.RefreshHeadingText();
        }

        /// <summary>
        /// Gets the reference point offset. This is the longitudinal offset between the centre of gravity (on the lateral axis) and reference point (also defined on the lateral axis)
        /// </summary>
        /// <value>The reference point offset.</value>
        public double ReferencePointOffset
        {
            // A negative result lies towards the front; for example, front 1.2 and rear 2.8 give
            // -1.2 for a front engine and 0.8 for a mid engine.
            get
            {
                // We can always start the calculation from the front of the vehicle until we know where the engine actually is
                if (!EngineLocationDefined) { return -FrontOffset; }

                switch (EngineLocation)
                {
                    // The midpoint of the two offsets, measured from the front: with front 1.2 and
                    // rear 2.8 this gives 2.0 - 1.2 = 0.8.
                    case EngineLocation.Middle:
                        // In this case the reference point is at the manufactures C of G
                        return (FrontOffset + RearOffset) / 2 - FrontOffset;
                    // For a rear engine the offset is the full rear offset, with a positive sign.
                    case EngineLocation.Rear:
                        // The equation for when the engine is at the rear
                        return RearOffset;
                    // An undefined location and a front engine give the same result, so both are
                    // measured from the front.
                    default:
                        // The equation for when the engine is at the front
                        return -FrontOffset;
                }
            }
        }

        /// <summary>
        /// Gets the length of the reference.
        /// </summary>
        /// <value>The length of the reference.</value>
        public double ReferenceLength
        {
            // With front 1.2 and rear 2.8 the length is 4.0, or 2.0 for a mid engine and 0 for a
            // rear engine.
            get
            {
                // We always use the maximum possible length for the comparison unless the engine location specifies otherwise
                double length = FrontOffset + RearOffset;
                if (EngineLocationDefined)
                {
                    // The middle case halves the total length, in line with the midpoint used for
                    // the reference point offset.
                    if (EngineLocation == EngineLocation.Middle)
                    {
                        // Half of the total length
                        return length = length / 2;
                    }
                    if (EngineLocation == EngineLocation.Rear)
                    {
                        // d2 = 0. in all cases
                        return 0;
                    }
                }
                // When the location is undefined or Front, the full front plus rear length is
                // used.
                return length;
            }
        }

        /// <summary>
        /// Gets or sets the front offset.
        /// </summary>
        [SessionData(true)]
        public double FrontOffset
        {
            get { return frontOffset; }
            set
            {
                // Changing an offset raises no notification for the reference point offset or
                // length, so bindings to those values won't refresh on their own.
                if (frontOffset == value) { return; }
                frontOffset = value;
                OnPropertyChanged(nameof(FrontOffset));
            }
        }

        /// <summary>
        /// Gets or sets the rear offset.
        /// </summary>
        [SessionData(true)]
        public double RearOffset
        {
            get { return rearOffset; }
            set
            {
                if (rearOffset == value) { return; }
                rearOffset = value;
                OnPropertyChanged(nameof(RearOffset));
            }
        }

        /// <summary>
        /// Gets or sets the vehicle's kerb mass.
        /// </summary>
        [SessionData(false)]
        public double KerbMass
        {
            get { return kerbMass; }
            set
            {
                // Mass is the divisor of the power to mass ratio, so it refreshes the same derived
                // set as power.
                if (kerbMass == value) { return; }
                kerbMass = value;
                OnPropertyChanged(nameof(KerbMass));
                OnPropertyChanged(nameof(PMR));
                OnPropertyChanged(nameof(TargetAcceleration));
                OnPropertyChanged(nameof(ReferenceAcceleration));
                OnPropertyChanged(nameof(ReferenceAccelerationMin));
                OnPropertyChanged(nameof(ReferenceAccelerationMax));
                OnPropertyChanged(nameof(MaxRPMAtEnd));
            }
        }

        /// <summary>
        /// Gets or sets the vehicle number.
        /// </summary>
        [SessionData(false)]
        public string VehicleNumber
        {
            get { return vehicleNumber; }
            set
            {
                if (Equals(vehicleNumber, value)) { return; }
                vehicleNumber = value;
                OnPropertyChanged(nameof(VehicleNumber));
            }
        }

        /// <summary>
        /// Gets or sets the engine model.
        /// </summary>
        [SessionData(false)]
        public string EngineModel
        {
            get { return engineModel; }
            set
            {
                if (Equals(engineModel, value)) { return; }
                engineModel = value;
                OnPropertyChanged(nameof(EngineModel));
            }
        }

        /// <summary>
        /// Gets or sets the engine number.
        /// </summary>
        [SessionData(false)]
        public string EngineNumber
        {
            get { return engineNumber; }
            set
            {
                if (Equals(engineNumber, value)) { return; }
                engineNumber = value;
                OnPropertyChanged(nameof(EngineNumber));
            }
        }

        /// <summary>
        /// Gets or sets the engine capacity.
        /// </summary>
        [SessionData(false)]
        public string EngineCapacity
        {
            get { return engineCapacity; }
            set
            {
                if (Equals(engineCapacity, value)) { return; }
                engineCapacity = value;
                OnPropertyChanged(nameof(EngineCapacity));
            }
        }

        /// <summary>
        /// Gets or sets the exhaust model.
        /// </summary>
        [SessionData(false)]
        public string ExhaustModel
        {
            get { return exhaustModel; }
            set
            {
                if (Equals(exhaustModel, value)) { return; }
                exhaustModel = value;
                OnPropertyChanged(nameof(ExhaustModel));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vehicle is electric
        /// </summary>
        [SessionData(false)]
        public bool ElectricVehicle
        {
            get { return isElectricVehicle; }
            set
            {
                if (value == isElectricVehicle) { return; }
                isElectricVehicle = value;
                OnPropertyChanged(nameof(ElectricVehicle));
            }
        }

        /// <summary>
        /// Gets or sets the driver's name.
        /// </summary>
        [SessionData(false)]
        public string DriverName
        {
            get { return driverName; }
            set
            {
                if (Equals(driverName, value)) { return; }
                driverName = value;
                OnPropertyChanged(nameof(DriverName));
            }
        }

        /// <summary>
        /// Gets or sets the Front tyre make.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreMake
        {
            get { return frontTyreMake; }
            set
            {
                if (Equals(frontTyreMake, value)) { return; }
                frontTyreMake = value;
                OnPropertyChanged(nameof(FrontTyreMake));
            }
        }

        /// <summary>
        /// Gets or sets the Rear tyre make.
        /// </summary>
        [SessionData(false)]
        public string RearTyreMake
        {
            get { return rearTyreMake; }
            set
            {
                if (Equals(rearTyreMake, value)) { return; }
                rearTyreMake = value;
                OnPropertyChanged(nameof(RearTyreMake));
            }
        }

        /// <summary>
        /// Gets or sets the Front tyre dimensions.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get { return frontTyreDimensions; }
            set
            {
                if (Equals(frontTyreDimensions, value)) { return; }
                frontTyreDimensions = value;
                OnPropertyChanged(nameof(FrontTyreDimensions));
            }
        }

        /// <summary>
        /// Gets or sets the Rear tyre dimensions.
        /// </summary>
        [SessionData(false)]
        public string RearTyreDimensions
        {
            get { return rearTyreDimensions; }
            set
            {
                if (Equals(rearTyreDimensions, value)) { return; }
                rearTyreDimensions = value;
                OnPropertyChanged(nameof(RearTyreDimensions));
            }
        }

        /// <summary>
        /// Gets or sets the Front tyre model.
        /// </summary>
        [SessionData(false)]
        public string FrontTyreModel
        {
            get { return frontTyreModel; }
            set
            {
                if (Equals(frontTyreModel, value)) { return; }
                frontTyreModel = value;
                OnPropertyChanged(nameof(FrontTyreModel));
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
                if (Equals(rearTyreModel, value)) { return; }
                rearTyreModel = value;
                OnPropertyChanged(nameof(RearTyreModel));
            }
        }

        /// <summary>
        /// Gets or sets the front tyre pressure.
        /// </summary>
        [SessionData(false)]
        public double FrontTyrePressure
        {
            get { return frontTyrePressure; }
            set
            {
                if (frontTyrePressure == value) { return; }
                frontTyrePressure = value;
                OnPropertyChanged(nameof(FrontTyrePressure));
            }
        }

        /// <summary>
        /// Gets or sets the rear tyre pressure.
        /// </summary>
        [SessionData(false)]
        public double RearTyrePressure
        {
            get { return rearTyrePressure; }
            set
            {
                if (rearTyrePressure == value) { return; }
                rearTyrePressure = value;
                OnPropertyChanged(nameof(RearTyrePressure));
            }
        }

        /// <summary>
        /// Gets or sets the front wheel dimensions.
        /// </summary>
        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get { return frontWheelDimensions; }
            set
            {
                if (Equals(frontWheelDimensions, value)) { return; }
                frontWheelDimensions = value;
                OnPropertyChanged(nameof(FrontWheelDimensions));
            }
        }

        /// <summary>
        /// Gets or sets the rear wheel dimensions.
        /// </summary>
        [SessionData(false)]
        public string RearWheelDimensions
        {
            get { return rearWheelDimensions; }
            set
            {
                if (Equals(rearWheelDimensions, value)) { return; }
                rearWheelDimensions = value;
                OnPropertyChanged(nameof(RearWheelDimensions));
            }
        }
        #endregion
        #region Calculated Values

        /// <summary>
        /// Gets the reference acceleration. This acceleration is the optimum value that should be achieved for the most accurate results and thus should typically be tried to be achieved during the test.
        /// </summary>
        /// <value>The reference acceleration.</value>
        public AccelerationG? ReferenceAcceleration
        {
            get
            {
                // Without a usable power to mass ratio there is no meaningful acceleration, so
                // null is returned rather than zero.
                if (!PMR.HasValue) { return null; }

                // For a power to mass ratio of 25 or more a separate formula is used for the reference acceleration
                if (PMR.Value >= 25)
                {
                    // Calculate the target acceleration in G!
                    return (AccelerationG)AccelerationConstants.ConvertToDefaultAccelerationUnit(1.59 * Math.Log10(PMR.Value) - 1.41, AccelerationUnit.MetresPerSecondSquared);
                }

                // Below a ratio of 25 the reference acceleration equals the target acceleration;
                // both are null together.
                return TargetAcceleration == null ? null : TargetAcceleration;
            }
        }

        /// <summary>
        /// Gets the target acceleration. This value is used when checking that the test achieves the minimum specified criteria for an otherwise valid test.
        /// </summary>
        /// <value>The target acceleration.</value>
        public AccelerationG? TargetAcceleration
        {
            get
            {
                if (PMR == null) { return null; }
                // This is computed in m/s² and converted to G; for example, a ratio of 100 gives
                // 0.63 * 2 - 0.09 = 1.17 m/s². At a ratio of 25 this gives about 0.79 m/s², and
                // the reference formula gives about 0.81.
                return (AccelerationG)AccelerationConstants.ConvertToDefaultAccelerationUnit(0.63 * Math.Log10(PMR.Value) - 0.09, AccelerationUnit.MetresPerSecondSquared);
            }
        }

        /// <summary>
        /// Gets the reference acceleration minimum. This is provided for analysing the acceleration achieved outside the test criteria and is typically 5 per cent lower than the reference acceleration
        /// </summary>
        /// <value>The reference acceleration minimum.</value>
        public AccelerationG? ReferenceAccelerationMin
        {
            get
            {
                if (ReferenceAcceleration == null) { return null; }
                // This is 95 % of the reference value, so with a reference of 1.77 m/s² it is
                // about 1.68 m/s² (computed in G).
                return (AccelerationG)((double)ReferenceAcceleration.Value * 0.95);
            }
        }

        /// <summary>
        /// Gets the minimum RPM at the start of the test.
        /// </summary>
        /// <value>The minimum RPM at start.</value>
        public double? MinRPMAtStart
        {
            get
            {
                // Don't calculate in this state as it will produce invalid results that could be confused with correctness
                if (RatedEngineRPM == 0 || IdleRPM == 0) { return null; }

                // This is idle plus 10 % of the span up to rated speed: idle 800 and rated 6000
                // give 800 + 520 = 1320.
                return (0.1) * (RatedEngineRPM - IdleRPM) + IdleRPM;
            }
        }

        /// <summary>
        /// Gets the maximum RPM at the end of the test. This is the maximum possible engine RPM and should in any case not be exceeded
        /// </summary>
        /// <value>The maximum RPM at end.</value>
        public double? MaxRPMAtEnd
        {
            get
            {
                // Don't calculate in this state as it will produce invalid results that could be confused with correctness
                if (PMR == null || RatedEngineRPM == 0 || IdleRPM == 0) { return null; }

                double ratedRPM = RatedEngineRPM;
                // With a ratio of 100, 100^-0.222 is about 0.36, so rated 6000 gives about 4320
                // RPM.
                double poweredVehicleMaxRPM = (2) * Math.Pow((double)PMR, -0.222) * ratedRPM;

                // .... or whichever is THE LOWER value of RPM... resulting RPM "MUST" BE LESS THAN THIS VALUE... ALL the way through the run
                double nonPoweredVehicleMaxRPM = 0.9 * ratedRPM;
                // In that example, 0.9 * 6000 = 5400, so the lower value of 4320 is the limit.
                return Math.Min(poweredVehicleMaxRPM, nonPoweredVehicleMaxRPM);
            }
        }

        /// <summary>
        /// Gets the reference acceleration maximum. This is provided for analysing the acceleration achieved outside the test criteria and is typically 5 per cent higher than the reference acceleration
        /// </summary>
        /// <value>The reference acceleration maximum.</value>
        public AccelerationG? ReferenceAccelerationMax
        {
            get
            {
                if (ReferenceAcceleration == null) { return null; }
                // This is 105 % of the reference value; with a reference of 1.77 m/s² it is about
                // 1.86 m/s².
                return (AccelerationG)((double)ReferenceAcceleration.Value * 1.05);
            }
        }

        /// <summary>
        /// Gets the Power to mass ratio or PMR for the vehicle. This value defines the target acceleration and thus is critical for correct testing
        /// </summary>
        /// <value>The pmr.</value>
        public double? PMR
        {
            get
            {
                // Calculated using R = 1,000 * P / M
                return (Power >= 1 && KerbMass >= 1) ? 1000 * Power / KerbMass : (double?)null;
            }
        }

        #endregion
        #endregion

        #region Overrides

        /// <summary>
        /// Gets the number of tabs
        /// </summary>
        /// <value>The number of tabs</value>
        protected override int? NumberOfTabs
        {
            // This value must match the number of property grids the session data is shown in.
            get
            {
                // Number of property grids
                return 5;
            }
        }

        /// <summary>
        /// Validates the session data against the specified settings and returns a message describing any problems (or an empty string if validation passed) – setting
        /// the <see cref="allowToSave" />, <see cref="isValidForReportToRun" /> and <see cref="isValidForTestToRun" /> as appropriate).
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="allowToSave">When overridden by derived classes, sets a value indicating whether any invalid session data should be prevented from being saved.</param>
        /// <param name="isValidForTestToRun">When overridden by derived classes; sets a value indicating whether the data is currently valid for the test to run.</param>
        /// <param name="isValidForReportToRun">When overridden by derived classes; sets a value indicating whether the data is currently valid for the report to run.</param>
        /// <returns>A message describing any problems (or <see langword="null" /> if the data is valid for the test to be run). Indescriminate of the values of the other parameters.</returns>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            // All three flags start true and the offset check is the only thing that clears them,
            // so any new check that blocks a run must clear them itself.
            allowToSave = true;
            isValidForReportToRun = true;
            isValidForTestToRun = true;

            List<string> errors = new List<string>();

            // Each offset must exceed a millimetre, and together they must reach at least 1 in the
            // same unit; otherwise the reference point and length would be meaningless.
            if (frontOffset < 0.001 || rearOffset < 0.001 || frontOffset + rearOffset < 1)
            {
                // With missing offsets the data can't be saved, tested or reported.
                allowToSave = false;
                isValidForReportToRun = false;
                isValidForTestToRun = false;
                errors.Add(Properties.Resources.FrontAndRearOffsetsMustBeDefined);
            }

            // Null rather than an empty string signals that the data is valid; several errors
            // would be joined one per line.
            return errors.Count > 0 ? string.Join(Environment.NewLine, errors) : null;
        }
        #endregion
    }
}
