/*
 * Keeps the chosen measurement units and decimal-place counts for speed, distance, acceleration,
 * angle, position, pressure, mass, temperature, time and CAN values as a serializable settings
 * object. Each setter stores a new value and raises PropertyChanged only when it differs, so bound
 * controls update without redundant notifications. Apply pushes the stored values into the shared
 * FormatOptions singleton, writing just the entries that differ, and then refreshes UnitsCache so
 * cached units and decimal places follow the change. Time and CAN carry only a decimal count, with
 * no unit.
 */
using System;
using System.ComponentModel;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.DataSource;
using System.Runtime.Serialization;

namespace VBOXTestSuite.Persistence
{
    /// <summary>
    /// Marked for both serializer styles; on the data-contract path only members carrying
    /// DataMember are written, and the PropertyChanged event is not among them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UnitAndFormatOptions : INotifyPropertyChanged
    {
        #region PrivateMembers
        
        /// <summary>
        /// Unit fields have no initializer, so a new object starts with each enum's zero value
        /// until a setter or deserialization fills it.
        /// </summary>
        [DataMember]
        private SpeedUnit speedUnit;

        [DataMember]
        private DistanceUnit distanceUnit;

        [DataMember]
        private AngleUnit angleUnit;

        [DataMember]
        private AccelerationUnit accelerationUnit;

        [DataMember]
        private LatLongUnit latLongUnit;

        [DataMember]
        private PressureUnit pressureUnit;

        [DataMember]
        private MassUnit massUnit;

        [DataMember]
        private TemperatureUnit temperatureUnit;

        #endregion

        #region PublicMembers

        /// <summary>
        /// Every property below uses the same pattern: compare, assign, then raise PropertyChanged
        /// with the property's own name so bindings refresh.
        /// </summary>
        public SpeedUnit SpeedUnit
        {
            get
            {
                return speedUnit;
            }
            set
            {
                // Without this equality check, assigning the current unit again would still notify
                // every listener.
                if (this.speedUnit != value)
                {
                    this.speedUnit = value;
                    this.PropertyChanged.Raise(this, "SpeedUnit");
                }
            }
        }
        
        /// <summary>
        /// Decimal-place counts default to 2 here. If a DataContractSerializer creates the object,
        /// constructors and field initializers do not run, so a count missing from the stored data
        /// comes back as 0 rather than this default.
        /// </summary>
        [DataMember]
        private int speedDecimal = 2;
        /// <summary>
        /// No range check is made here; Apply later narrows the value to a byte.
        /// </summary>
        public int SpeedDecimal
        {
            get
            {
                return speedDecimal;
            }
            set
            {
                if (this.speedDecimal != value)
                {
                    this.speedDecimal = value;
                    this.PropertyChanged.Raise(this, "SpeedDecimal");
                }
            }
        }

        public PressureUnit PressureUnit
        {
            get
            {
                return pressureUnit;
            }
            set
            {
                if (this.pressureUnit != value)
                {
                    this.pressureUnit = value;
                    this.PropertyChanged.Raise(this, "PressureUnit");
                }
            }
        }

        [DataMember]
        private int pressureDecimal = 2;
        public int PressureDecimal
        {
            get
            {
                return pressureDecimal;
            }
            set
            {
                if (this.pressureDecimal != value)
                {
                    this.pressureDecimal = value;
                    this.PropertyChanged.Raise(this, "PressureDecimal");
                }
            }
        }

        public MassUnit MassUnit
        {
            get
            {
                return massUnit;
            }
            set
            {
                if (this.massUnit != value)
                {
                    this.massUnit = value;
                    this.PropertyChanged.Raise(this, "MassUnit");
                }
            }
        }

        [DataMember]
        private int massDecimal = 2;
        public int MassDecimal
        {
            get
            {
                return massDecimal;
            }
            set
            {
                if (this.massDecimal != value)
                {
                    this.massDecimal = value;
                    this.PropertyChanged.Raise(this, "MassDecimal");
                }
            }
        }

        public TemperatureUnit TemperatureUnit
        {
            get
            {
                return temperatureUnit;
            }
            set
            {
                if (this.temperatureUnit != value)
                {
                    this.temperatureUnit = value;
                    this.PropertyChanged.Raise(this, "TemperatureUnit");
                }
            }
        }

        [DataMember]
        private int temperatureDecimal = 2;
        public int TemperatureDecimal
        {
            get
            {
                return temperatureDecimal;
            }
            set
            {
                if (this.temperatureDecimal != value)
                {
                    this.temperatureDecimal = value;
                    this.PropertyChanged.Raise(this, "TemperatureDecimal");
                }
            }
        }

        public DistanceUnit DistanceUnit
        {
            get
            {
                return distanceUnit;
            }
            set
            {
                if (this.distanceUnit != value)
                {
                    this.distanceUnit = value;
                    this.PropertyChanged.Raise(this, "DistanceUnit");
                }
            }
        }

        [DataMember]
        private int distanceDecimal = 2;
        public int DistanceDecimal
        {
            get
            {
                return distanceDecimal;
            }
            set
            {
                if (this.distanceDecimal != value)
                {
                    this.distanceDecimal = value;
                    this.PropertyChanged.Raise(this, "DistanceDecimal");
                }
            }
        }

        public AccelerationUnit AccelerationUnit
        {
            get
            {
                return accelerationUnit;
            }
            set
            {
                if (this.accelerationUnit != value)
                {
                    this.accelerationUnit = value;
                    this.PropertyChanged.Raise(this, "AccelerationUnit");
                }
            }
        }

        [DataMember]
        private int accelerationDecimal = 2;
        public int AccelerationDecimal
        {
            get
            {
                return accelerationDecimal;
            }
            set
            {
                if (this.accelerationDecimal != value)
                {
                    this.accelerationDecimal = value;
                    this.PropertyChanged.Raise(this, "AccelerationDecimal");
                }
            }
        }

        /// <summary>
        /// Time has a decimal count but no unit field; Apply writes it to the TimeAlwaysInSeconds
        /// entry of FormatOptions.Instance.
        /// </summary>
        [DataMember]
        private int timeDecimal = 2;
        public int TimeDecimal
        {
            get
            {
                return timeDecimal;
            }
            set
            {
                if (this.timeDecimal != value)
                {
                    this.timeDecimal = value;
                    this.PropertyChanged.Raise(this, "TimeDecimal");
                }
            }
        }

        public AngleUnit AngleUnit
        {
            get
            {
                return angleUnit;
            }
            set
            {
                if (this.angleUnit != value)
                {
                    this.angleUnit = value;
                    this.PropertyChanged.Raise(this, "AngleUnit");
                }
            }
        }

        /// <summary>
        /// Angles default to one decimal place, unlike the two used for most quantities.
        /// </summary>
        [DataMember]
        private int angleDecimal = 1;
        public int AngleDecimal
        {
            get
            {
                return angleDecimal;
            }
            set
            {
                if (this.angleDecimal != value)
                {
                    this.angleDecimal = value;
                    this.PropertyChanged.Raise(this, "AngleDecimal");
                }
            }
        }

        public LatLongUnit LatLongUnit
        {
            get
            {
                return latLongUnit;
            }
            set
            {
                if (this.latLongUnit != value)
                {
                    this.latLongUnit = value;
                    this.PropertyChanged.Raise(this, "LatLongUnit");
                }
            }
        }

        /// <summary>
        /// Latitude and longitude keep six places by default, the most of any quantity here.
        /// </summary>
        [DataMember]
        private int latLongDecimal = 6;
        public int LatLongDecimal
        {
            get
            {
                return latLongDecimal;
            }
            set
            {
                if (this.latLongDecimal != value)
                {
                    this.latLongDecimal = value;
                    this.PropertyChanged.Raise(this, "LatLongDecimal");
                }
            }
        }

        /// <summary>
        /// CAN values default to three decimals and, like time, have no unit field.
        /// </summary>
        [DataMember]
        private int canDecimal = 3;
        public int CanDecimal
        {
            get
            {
                return canDecimal;
            }
            set
            {
                if (this.canDecimal != value)
                {
                    this.canDecimal = value;
                    this.PropertyChanged.Raise(this, "CanDecimal");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies every unit and decimal setting into the FormatOptions singleton and returns true
        /// if at least one value there had to change; false means the singleton already matched.
        /// Each check compares before writing, so unchanged entries are not reassigned.
        /// </summary>
        public bool Apply()
        {
            // Starts false and flips to true on the first differing entry; later matching entries
            // never reset it.
            bool bUpdated = false;
            // Units are applied first, then decimal places. Each step reads the singleton,
            // compares it with the stored field and writes only on a difference.
            if (FormatOptions.Instance.Speed.Units != this.speedUnit)
            {
                FormatOptions.Instance.Speed.Units = this.speedUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Distance.Units != this.distanceUnit)
            {
                FormatOptions.Instance.Distance.Units = this.distanceUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Acceleration.Units != this.accelerationUnit)
            {
                FormatOptions.Instance.Acceleration.Units = this.accelerationUnit;
                bUpdated = true;
            }

            // Angle and LatLong read through their properties rather than the fields. The getters
            // return the fields directly, so the result is the same.
            if (FormatOptions.Instance.Angle.Units != this.AngleUnit)
            {
                FormatOptions.Instance.Angle.Units = this.AngleUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.LatLong.Units != this.LatLongUnit)
            {
                FormatOptions.Instance.LatLong.Units = this.LatLongUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Pressure.Units != this.pressureUnit)
            {
                FormatOptions.Instance.Pressure.Units = this.pressureUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Mass.Units != this.massUnit)
            {
                FormatOptions.Instance.Mass.Units = this.massUnit;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Temperature.Units != this.temperatureUnit)
            {
                FormatOptions.Instance.Temperature.Units = this.temperatureUnit;
                bUpdated = true;
            }

            // Decimal counts are cast to byte in both the comparison and the assignment, so the
            // check matches what gets stored. In an unchecked context a count outside 0 to 255
            // wraps; for example, 300 becomes 44 and -1 becomes 255.
            if (FormatOptions.Instance.Speed.DecimalPlaces != (byte)this.speedDecimal)
            {
                FormatOptions.Instance.Speed.DecimalPlaces = (byte)this.speedDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Distance.DecimalPlaces != (byte)this.distanceDecimal)
            {
                FormatOptions.Instance.Distance.DecimalPlaces = (byte)this.distanceDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Acceleration.DecimalPlaces != (byte)this.accelerationDecimal)
            {
                FormatOptions.Instance.Acceleration.DecimalPlaces = (byte)this.accelerationDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Angle.DecimalPlaces != (byte)this.angleDecimal)
            {
                FormatOptions.Instance.Angle.DecimalPlaces = (byte)this.angleDecimal;
                bUpdated = true;
            }

            // The LatLong default of six, like every default in this class, fits a byte and passes
            // through unchanged.
            if (FormatOptions.Instance.LatLong.DecimalPlaces != (byte)this.latLongDecimal)
            {
                FormatOptions.Instance.LatLong.DecimalPlaces = (byte)this.latLongDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Pressure.DecimalPlaces != (byte)this.pressureDecimal)
            {
                FormatOptions.Instance.Pressure.DecimalPlaces = (byte)this.pressureDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Mass.DecimalPlaces != (byte)this.massDecimal)
            {
                FormatOptions.Instance.Mass.DecimalPlaces = (byte)this.massDecimal;
                bUpdated = true;
            }

            if (FormatOptions.Instance.Temperature.DecimalPlaces != (byte)this.temperatureDecimal)
            {
                FormatOptions.Instance.Temperature.DecimalPlaces = (byte)this.temperatureDecimal;
                bUpdated = true;
            }

            // Time goes to the TimeAlwaysInSeconds entry, and only its decimal places are set.
            if (FormatOptions.Instance.TimeAlwaysInSeconds.DecimalPlaces != (byte)this.timeDecimal)
            {
                FormatOptions.Instance.TimeAlwaysInSeconds.DecimalPlaces = (byte)this.timeDecimal;
                bUpdated = true;
            }

            // CAN has only decimal places to apply.
            if (FormatOptions.Instance.Can.DecimalPlaces != (byte)this.canDecimal)
            {
                FormatOptions.Instance.Can.DecimalPlaces = (byte)this.canDecimal;
                bUpdated = true;
            }
            // The refresh runs whether or not anything changed, and only after all writes, so the
            // cache sees the complete new set of values at once.
            UnitsCache.RefreshUnitsAndDecimalPlaces();
            return bUpdated;
        }
        #endregion

        #region PropertyChanged handling

        /// <summary>
        /// Raised by the property setters through the Raise helper; Apply does not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
