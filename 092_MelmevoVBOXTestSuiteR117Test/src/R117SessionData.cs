/*
 * Holds the per-session details entered for an R117 test: track, weather, vehicle, engine and tyre
 * data. Each property setter returns early when the value has not changed and raises a change
 * notification otherwise. Strings are compared with object.Equals, and doubles are compared with
 * Maths.Compare at a tolerance of 1e-11. A TabIndex field, kept between 0 and 4 by the navigation
 * overrides, steps the form left and right. Validate is the only place that blocks saving, testing
 * or reporting, and it checks just the front and rear offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.R117Test.Properties;

namespace Melmevo.VBOXTestSuite.R117Test
{
    /// <summary>
    /// Every stored value sits in a private field, and the matching setter is the only path that
    /// raises a change notification for it.
    /// </summary>
    public class R117SessionData : SessionDataBase
    {
        #region Fields

        private string testTrack;
        private string testFacility;
        private string comments;
        private string weather;
        private double temperature;
        private double trackTemperature;
        private double humidity;
        /// <summary>
        /// Wind speed starts at 5 rather than 0, so a first assignment of 5 is seen as no change
        /// and raises no notification.
        /// </summary>
        private double windSpeed = 5;
        private double backgroundNoise;
        private double power;
        private string vehicleModel;
        private double frontOffset;
        private double rearOffset;
        private double kerbMass;
        private string driverName;
        private string frontTyreMake;
        private string rearTyreMake;
        private string frontTyreDimensions;
        private string rearTyreDimensions;
        private string frontTyreModel;
        private string rearTyreModel;
        private double frontTyrePressure;
        private double rearTyrePressure;
        /// <summary>
        /// Defaults to the first name that Enum.GetNames returns for the TyreClass enum, which is
        /// the member with the smallest value, so TyreClass starts on the first entry of
        /// TyreClassItems; FirstOrDefault would give null only if the enum had no members.
        /// </summary>
        private string tyreClass = Enum.GetNames(typeof(TyreClass)).FirstOrDefault();
        private string frontWheelDimensions;
        private string rearWheelDimensions;
        private string vehicleNumber;
        private string engineModel;
        private string engineNumber;
        /// <summary>
        /// Current tab position, kept in 0 to 4 only by CanMoveLeft and CanMoveRight; the TabIndex
        /// setter itself accepts any integer.
        /// </summary>
        private int tabIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing to set up here, because the defaults come from the field initialisers above.
        /// </summary>
        public R117SessionData()
        { }

        #endregion

        #region Properties

        /// <summary>
        /// The string setters share one pattern: object.Equals treats two nulls as equal and
        /// compares strings by value, case-sensitively, so assigning the same text again raises no
        /// PropertyChanged.
        /// </summary>
        [SessionData(false)]
        public string TestTrack
        {
            get { return this.testTrack; }
            set
            {
                if (object.Equals(this.testTrack, value))
                {
                    return;
                }
                this.testTrack = value;
                this.OnPropertyChanged("TestTrack");
            }
        }

        [SessionData(false)]
        public string TestFacility
        {
            get { return this.testFacility; }
            set
            {
                if (object.Equals(this.testFacility, value))
                {
                    return;
                }
                this.testFacility = value;
                this.OnPropertyChanged("TestFacility");
            }
        }

        [SessionData(false)]
        public string Comments
        {
            get { return this.comments; }
            set
            {
                if (object.Equals(this.comments, value))
                {
                    return;
                }
                this.comments = value;
                this.OnPropertyChanged("Comments");
            }
        }

        [SessionData(false)]
        public string Weather
        {
            get { return this.weather; }
            set
            {
                if (object.Equals(this.weather, value))
                {
                    return;
                }
                this.weather = value;
                this.OnPropertyChanged("Weather");
            }
        }

        /// <summary>
        /// The double setters share one pattern: a new value that Maths.Compare reports as Equal to
        /// the stored one within 1e-11 is dropped, so the field keeps its old value and nothing is
        /// notified.
        /// </summary>
        [SessionData(false)]
        public double Temperature
        {
            get { return this.temperature; }
            set
            {
                if (Maths.Compare(this.temperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.temperature = value;
                this.OnPropertyChanged("Temperature");
            }
        }

        [SessionData(false)]
        public double TrackTemperature
        {
            get { return this.trackTemperature; }
            set
            {
                if (Maths.Compare(this.trackTemperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.trackTemperature = value;
                this.OnPropertyChanged("TrackTemperature");
            }
        }

        [SessionData(false)]
        public double Humidity
        {
            get { return this.humidity; }
            set
            {
                if (Maths.Compare(this.humidity, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.humidity = value;
                this.OnPropertyChanged("Humidity");
            }
        }

        /// <summary>
        /// A write that matches the field's default of 5 is ignored here by the same tolerance
        /// check.
        /// </summary>
        [SessionData(false)]
        public double WindSpeed
        {
            get { return this.windSpeed; }
            set
            {
                if (Maths.Compare(this.windSpeed, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.windSpeed = value;
                this.OnPropertyChanged("WindSpeed");
            }
        }

        [SessionData(false)]
        public double BackgroundNoise
        {
            get { return this.backgroundNoise; }
            set
            {
                if (Maths.Compare(this.backgroundNoise, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.backgroundNoise = value;
                this.OnPropertyChanged("BackgroundNoise");
            }
        }

        [SessionData(false)]
        public string VehicleModel
        {
            get { return this.vehicleModel; }
            set
            {
                if (object.Equals(this.vehicleModel, value))
                {
                    return;
                }
                this.vehicleModel = value;
                this.OnPropertyChanged("VehicleModel");
            }
        }

        [SessionData(false)]
        public double Power
        {
            get { return this.power; }
            set
            {
                if (Maths.Compare(this.power, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.power = value;
                this.OnPropertyChanged("Power");
            }
        }

        /// <summary>
        /// FrontOffset and RearOffset are the only properties tagged SessionData(true); the rest
        /// are tagged false, and TabIndex and TyreClassItems are not tagged at all.
        /// </summary>
        [SessionData(true)]
        public double FrontOffset
        {
            get { return this.frontOffset; }
            set
            {
                if (Maths.Compare(this.frontOffset, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.frontOffset = value;
                this.OnPropertyChanged("FrontOffset");
            }
        }

        /// <summary>
        /// Validate reads this value together with FrontOffset: each must be at least 0.001 and
        /// their sum at least 1.0.
        /// </summary>
        [SessionData(true)]
        public double RearOffset
        {
            get { return this.rearOffset; }
            set
            {
                if (Maths.Compare(this.rearOffset, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.rearOffset = value;
                this.OnPropertyChanged("RearOffset");
            }
        }

        [SessionData(false)]
        public double KerbMass
        {
            get { return this.kerbMass; }
            set
            {
                if (Maths.Compare(this.kerbMass, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.kerbMass = value;
                this.OnPropertyChanged("KerbMass");
            }
        }

        [SessionData(false)]
        public string VehicleNumber
        {
            get { return this.vehicleNumber; }
            set
            {
                if (object.Equals(this.vehicleNumber, value))
                {
                    return;
                }
                this.vehicleNumber = value;
                this.OnPropertyChanged("VehicleNumber");
            }
        }

        [SessionData(false)]
        public string EngineModel
        {
            get { return this.engineModel; }
            set
            {
                if (object.Equals(this.engineModel, value))
                {
                    return;
                }
                this.engineModel = value;
                this.OnPropertyChanged("EngineModel");
            }
        }

        [SessionData(false)]
        public string EngineNumber
        {
            get { return this.engineNumber; }
            set
            {
                if (object.Equals(this.engineNumber, value))
                {
                    return;
                }
                this.engineNumber = value;
                this.OnPropertyChanged("EngineNumber");
            }
        }

        [SessionData(false)]
        public string DriverName
        {
            get { return this.driverName; }
            set
            {
                if (object.Equals(this.driverName, value))
                {
                    return;
                }
                this.driverName = value;
                this.OnPropertyChanged("DriverName");
            }
        }

        [SessionData(false)]
        public string FrontTyreMake
        {
            get { return this.frontTyreMake; }
            set
            {
                if (object.Equals(this.frontTyreMake, value))
                {
                    return;
                }
                this.frontTyreMake = value;
                this.OnPropertyChanged("FrontTyreMake");
            }
        }

        [SessionData(false)]
        public string RearTyreMake
        {
            get { return this.rearTyreMake; }
            set
            {
                if (object.Equals(this.rearTyreMake, value))
                {
                    return;
                }
                this.rearTyreMake = value;
                this.OnPropertyChanged("RearTyreMake");
            }
        }

        [SessionData(false)]
        public string FrontTyreDimensions
        {
            get { return this.frontTyreDimensions; }
            set
            {
                if (object.Equals(this.frontTyreDimensions, value))
                {
                    return;
                }
                this.frontTyreDimensions = value;
                this.OnPropertyChanged("FrontTyreDimensions");
            }
        }

        [SessionData(false)]
        public string RearTyreDimensions
        {
            get { return this.rearTyreDimensions; }
            set
            {
                if (object.Equals(this.rearTyreDimensions, value))
                {
                    return;
                }
                this.rearTyreDimensions = value;
                this.OnPropertyChanged("RearTyreDimensions");
            }
        }

        [SessionData(false)]
        public string FrontTyreModel
        {
            get { return this.frontTyreModel; }
            set
            {
                if (object.Equals(this.frontTyreModel, value))
                {
                    return;
                }
                this.frontTyreModel = value;
                this.OnPropertyChanged("FrontTyreModel");
            }
        }

        [SessionData(false)]
        public string RearTyreModel
        {
            get { return this.rearTyreModel; }
            set
            {
                if (object.Equals(this.rearTyreModel, value))
                {
                    return;
                }
                this.rearTyreModel = value;
                this.OnPropertyChanged("RearTyreModel");
            }
        }

        [SessionData(false)]
        public double FrontTyrePressure
        {
            get { return this.frontTyrePressure; }
            set
            {
                if (Maths.Compare(this.frontTyrePressure, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.frontTyrePressure = value;
                this.OnPropertyChanged("FrontTyrePressure");
            }
        }

        [SessionData(false)]
        public double RearTyrePressure
        {
            get { return this.rearTyrePressure; }
            set
            {
                if (Maths.Compare(this.rearTyrePressure, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.rearTyrePressure = value;
                this.OnPropertyChanged("RearTyrePressure");
            }
        }

        /// <summary>
        /// Holds one of the TyreClass enum names as text.
        /// </summary>
        [SessionData(false)]
        public string TyreClass
        {
            get { return this.tyreClass; }
            set
            {
                // Uses the string == operator, which gives the same value comparison as
                // object.Equals in the other string setters. Nothing checks that the new value is
                // one of the enum names.
                if (this.tyreClass == value)
                {
                    return;
                }

                this.tyreClass = value;
                this.OnPropertyChanged("TyreClass");
            }
        }

        /// <summary>
        /// Builds a new list on every read from the enum's names, in the order Enum.GetNames
        /// returns them. It has no backing field and never raises a change notification.
        /// </summary>
        public List<string> TyreClassItems
        {
            get
            {
                return Enum.GetNames(typeof(TyreClass)).ToList();
            }
        }

        [SessionData(false)]
        public string FrontWheelDimensions
        {
            get { return this.frontWheelDimensions; }
            set
            {
                if (object.Equals(this.frontWheelDimensions, value))
                {
                    return;
                }
                this.frontWheelDimensions = value;
                this.OnPropertyChanged("FrontWheelDimensions");
            }
        }

        [SessionData(false)]
        public string RearWheelDimensions
        {
            get { return this.rearWheelDimensions; }
            set
            {
                if (object.Equals(this.rearWheelDimensions, value))
                {
                    return;
                }
                this.rearWheelDimensions = value;
                this.OnPropertyChanged("RearWheelDimensions");
            }
        }

        /// <summary>
        /// Not tagged with SessionData, unlike the data properties above. OnMoveLeft and
        /// OnMoveRight write it through this setter so the change notification fires.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return this.tabIndex;
            }
            set
            {
                if (this.tabIndex == value)
                {
                    return;
                }
                this.tabIndex = value;
                this.OnPropertyChanged("TabIndex");
            }
        }

        /// <summary>
        /// Reports that left/right navigation applies to this session data; the four overrides
        /// below supply its bounds and steps.
        /// </summary>
        protected override bool HasLeftRightNavigation { get { return true; } }

        #endregion

        #region Methods
        /// <summary>
        /// Blocks moving left from the first tab, index 0.
        /// </summary>
        protected override bool CanMoveLeft(object parameter)
        { return this.tabIndex > 0; }

        /// <summary>
        /// Blocks moving right from index 4, giving five positions from 0 to 4.
        /// </summary>
        protected override bool CanMoveRight(object parameter)
        { return this.tabIndex < 4; }

        /// <summary>
        /// Runs the base handler first, then increments through the property so TabIndex raises its
        /// notification. Nothing clamps the value here, so the upper bound depends on CanMoveRight,
        /// e.g. 3 becomes 4 and CanMoveRight then returns false.
        /// </summary>
        protected override void OnMoveRight(object parameter)
        {
            base.OnMoveRight(parameter);
            this.TabIndex = this.TabIndex + 1;
        }

        protected override void OnMoveLeft(object parameter)
        {
            // Base handler first, then decrement; the lower bound of 0 depends on CanMoveLeft.
            base.OnMoveLeft(parameter);
            this.TabIndex = this.TabIndex - 1;
        }

        /// <summary>
        /// Starts with every flag true and turns all three off together when the single offset rule
        /// fails. It returns the collected messages joined by newlines, or null when none were
        /// added.
        /// </summary>
        protected override string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            allowToSave = true;
            isValidForReportToRun = true;
            isValidForTestToRun = true;

            List<string> messageCollection = new List<string>();

            // Fails when either offset is below 0.001 or the two add up to less than 1.0. For
            // example, front 0.5 and rear 0.4 each pass the first two checks, but their sum of 0.9
            // fails, as does any case where either offset is still at its default of 0.
            if (this.frontOffset < 0.001 || this.rearOffset < 0.001 || this.frontOffset + this.rearOffset < 1.0)
            {
                allowToSave = false;
                isValidForReportToRun = false;
                isValidForTestToRun = false;
                messageCollection.Add(Resources.Message_FrontAndRearOffsetsMustBeDefined);
            }

            // Returning null rather than an empty string signals that validation passed.
            return messageCollection.Any() ? string.Join(Environment.NewLine, messageCollection) : null;
        }
        #endregion
    }
}
